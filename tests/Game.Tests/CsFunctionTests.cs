// The Cs* globals a game script calls: scene objects, input, camera, loading, bytes, bullets, particles,
// sound, styles, object events, animation and labels, each run from a LuaScript.init on the frame loop.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Checks the Cs* script globals through Lua. Each test starts the game with Lib ahead of its
/// script, runs engine frames, then reads Lua values back as comma-joined text. Scripts mostly act
/// when they start and leave a check() that runs only after the frames, so a value can be taken
/// both before and after the engine's turn. Every test then asserts that rec.errors is empty.
/// </summary>
public class CsFunctionTests
{
    /// <summary>
    /// New builds a type by name from type-and-value pairs, Obj makes a named GameObject, and Add
    /// adds a component by type name. S joins tostring of every argument with commas; it counts
    /// them with select('#'), so a nil inside the list still prints as nil rather than ending it.
    /// </summary>
    internal const string Lib = @"
T = CsFindType
function New(n, ...) return cs_Base:InitClass(n, CsInitObjectArr(...)) end
function Obj(n) return New('UnityEngine.GameObject', 'string', n) end
function Add(g, n) return g:AddComponent(T(n)) end
function S(...) local t = {} for i = 1, select('#', ...) do t[i] = tostring((select(i, ...))) end return table.concat(t, ',') end
";

    static void Start(string lua) => TestGame.Start(Lib + lua);

    /// <summary>
    /// Lua numbers come back as double, so the length is compared with 0.0, not 0.
    /// </summary>
    static void NoErrors() => Assert.Equal(0.0, TestGame.Lua("#rec.errors"));

    /// <summary>
    /// Scene: a is read in the same start as CsDestroy(k), so k still names p(Clone) with its kid,
    /// yet by check CsIsNull(k) is true. c was parented before p moved to (1, 2, 3), hence its
    /// height 2, and q lands under k with c's scale 2 and height 2. Camera: world (5, 0, 7) maps to
    /// screen (485, 327), whose ray meets y 0 at x 5, z 7 again; with the camera at y -1 every
    /// raycast misses, and CsRaycast2 gives no values at all.
    /// </summary>
    [Theory]
    [InlineData("scene objects", @"
p = Obj('p'); c = Obj('c'); CsSetName(c, 'kid'); CsSetParent(c.transform, p.transform)
CsSetPosition(p.transform, 1, 2, 3); CsSetScale(c.transform, 2, 2, 2); CsRotate(c.transform, 0, 90, 0)
r = Add(c, 'UnityEngine.Renderer'); m = New('UnityEngine.Material'); x = New('UnityEngine.Texture2D', 'int', 4, 'int', 4)
CsSetMaterial(r, m); CsSetMainTexture(m, x)
k = CsInstantiate(p); q = CsInstantiateInParent(p, c.transform, k.transform); CsSetActive(c, false); CsDestroy(k)
a = S(CsGetName(k), CsFindChild(k.transform, 'kid') ~= nil, q.transform.parent == k.transform, q.transform.localScale.x, q.transform.position.y)
function check() local R = T('UnityEngine.Renderer') return S(a, CsGetName(CsFindChild(p.transform, 'kid').gameObject),
  CsFindChild(p.transform, 'no'), c.transform.position.y, c.transform.localScale.x, c.transform.eulerAngles.y,
  CsGetComponent(c, R) == r, CsGetComponentInChildren(p, R) == r, CsGetComponent(p, R), r.material.mainTexture == x,
  c.activeSelf, CsIsNull(k), CsIsNull(p)) end",
        "p(Clone),true,true,2,2,kid,nil,2,2,90,true,true,nil,true,false,true,false")]
    [InlineData("camera and ground", @"
cam = Add(Obj('cam'), 'UnityEngine.Camera'); CsSetPosition(cam.transform, 0, 10, 0)
local ray, P, h = CsScreenPointToRay(cam, 485, 327), T('HHPhysics'), New('UnityEngine.RaycastHit')
a = S(CsWorldToScreenPoint(cam, 5, 0, 7)) .. ';' .. S(CsRaycast(ray).x, CsRaycast(ray).z, P.Raycast(ray, h).z) .. ';' .. S(CsRaycast2(ray))
CsSetPosition(cam.transform, 0, -1, 0); ray = CsScreenPointToRay(cam, 485, 327)
a = a .. ';' .. S(CsRaycast(ray), P.Raycast(ray, h), select('#', CsRaycast2(ray)))
function check() return a end", "485,327;5,7,7;5,0,7;nil,nil,0")]
    [InlineData("byte buffers", @"
b = New('HHByteArray', 'int', 32)
CsByteWriteShort(b, 7); CsByteWriteInt(b, -70000); CsByteWriteByte(b, 200); CsByteWriteUTF_1(b, 'hé')
CsByteWriteUTF_2(b, 'abcdef', 4); CsByteWriteUTF_2(b, 'x', 3); CsByteWriteByte(b, 1); CsByteJoinShort(b, 300)
a = S(CsByteGetLength(b), CsByteReadShort(b), CsByteReadShort(b), CsByteReadInt(b), CsByteReadByte(b), CsByteReadUTF_1(b),
  CsByteReadUTF_2(b, 4), CsByteReadUTF_2(b, 3), CsByteReadBool(b), CsByteGetLength(b))
CsByteJoinShort(b, -2); local y = CsByteReadbytes(b, 2); CsByteClear(b); CsByteWriteBytes(b, y)
a = a .. ';' .. S(CsGetValue(y, 0), CsByteGetLength(b), CsByteReadShort(b))
function check() return a end", "21,300,7,-70000,200,hé,abcd,x,true,0;254,2,-2")]
    [InlineData("particles", @"
pe = Add(Obj('pe'), 'UnityEngine.ParticleEmitter')
CsEmit(pe, 1, 2, 3, 0, 1, 0, 1, 2, 1, 0); CsEmit(pe, 4, 0, 0, 0, 0, 0, 1, 2, 1, 0); CsTranslateParticle(pe, 2)
local ps = pe.particles
a = S(pe.particleCount, ps:GetValue(0).position.x, ps:GetValue(1).position.x, ps:GetValue(0).position.y)
CsClearParticle(pe)
function check() return S(a, pe.particleCount) end", "2,3,6,2,0")]
    [InlineData("sound", @"
local g = Obj('snd'); s = Add(g, 'UnityEngine.AudioSource'); l = Add(g, 'UnityEngine.AudioListener'); clip = New('UnityEngine.AudioClip')
CsAudioPlayLoop(s, clip, 0.5); a = S(s.clip == clip, s.volume, s.isPlaying)
CsAudioStopLoop(s); a = S(a, s.clip); CsAudioStop(s); a = S(a, s.isPlaying)
CsAudioPlayOneShot(s, clip, 1); CsSetAudioListenerEnabled(l, false)
function check() return S(a, s.isPlaying, l.enabled) end", "true,0.5,true,nil,false,true,false")]
    [InlineData("GUI styles and colours", @"
s = CsCreateGUIStyle(); x = New('UnityEngine.Texture2D', 'int', 2, 'int', 2); f = New('UnityEngine.Font')
c = CsCreateColor(1, 0, 0, 1); local c2 = CsSetColor(c, 0, 0.5, 1, 0.25)
CsSetBackground(s.normal, x); CsSetCextColor(s.normal, c2); CsSetClipping(s, T('UnityEngine.TextClipping').Clip)
CsSetAlignment(s, T('UnityEngine.TextAnchor').MiddleCenter); CsSetFontSize(s, 12.7); CsSetRichText(s, 0)
CsSetFontStyle(s, T('UnityEngine.FontStyle').Bold); CsSetWordWrap(s, true); CsSetFont(s, f); CsSetRectOffset(s.padding, 1, 2, 3, 4)
function check() local n, p = s.normal, s.padding return S(n.background == x, n.textColor.g, n.textColor.a, c.r, s.clipping,
  s.alignment, s.fontSize, s.richText, s.fontStyle, s.wordWrap, s.font == f, p.top, p.bottom, p.left, p.right) end",
        "true,0.5,0.25,1,Clip,MiddleCenter,12,true,Bold,true,true,1,2,3,4")]
    [InlineData("animation", @"
local g = Obj('anim'); an = Add(g, 'UnityEngine.Animation'); local st = Add(g, 'AnimationStartTime')
st.AnimationName = 'run'; st.StartTime = 1.5; CsAnimationPlay(an, 'jump')
function check() return S(an:IsPlaying('jump'), an:get_Item('run').time) end", "true,1.5")]
    [InlineData("HP bars and labels", @"
g = Obj('hp'); local lb = Add(g, 'UILabel'); CsSetHpBar(Add(g, 'HpBar'), 0.25); CsSet3DText(lb, 'Lv 3'); CsSet3DTextDepth(lb, 7)
function check() return S(g.transform.localScale.x, g.transform.localScale.y, lb.text, lb.depth) end", "0.25,1,Lv 3,7")]
    public void CsFunctionsWorkThroughLua(string area, string lua, string expected)
    {
        // Byte case: the 21 unread bytes are 2 for the 300 that CsByteJoinShort puts ahead of the
        // rest, so it is read first, then 2, 4 and 1, then 4 for 'hé', 4 and 3 for the fixed-width
        // texts, and 1, leaving 0. CsGetValue(y, 0) gives 254, the low byte of -2, so shorts go
        // low byte first.
        Start(lua);
        // Particles: CsTranslateParticle(pe, 2) takes x 1 and 4 to 3 and 6, while the first
        // particle keeps y 2. Sound: CsAudioStopLoop leaves the clip nil, CsAudioStop makes
        // isPlaying false, and the later one-shot makes it true again. Styles: CsSetColor returns
        // a new colour and leaves c.r at 1, font size 12.7 reads back as 12, the 0 given to
        // CsSetRichText reads back true, and CsSetRectOffset takes top, bottom, left, right.
        Engine.Frame();
        Assert.True(expected == (string)TestGame.Lua("check()"), area + ": " + TestGame.Lua("check()"));
        NoErrors();
    }

    [Fact]
    public void InputStateReachesScripts()
    {
        // The mouse, touches, key and event set below, after Start, are what OnGUI reads in the
        // frame. Touch results are position x, y then delta x, y: touch 0, which is Moved, gives
        // 1,2,3,4.
        Start(@"K, E = T('UnityEngine.KeyCode'), T('UnityEngine.EventType')
function OnGUI() seen = S(CsGetMousePosition().x, CsGetTouchCount(), CsGetTouchs().Length, CsGetTouch(1).position.y,
  CsGetKeyDown(K.Escape), CsGetKeyDown(K.Space), CsCurrentEventEqualsType(E.MouseDown))
  .. ';' .. S(CsGetMoveTouchInfo(0)) .. ';' .. S(CsGetMoveTouchInfo(1)) .. ';' .. S(CsGetTouchInfo(1)) end");
        Input.mousePosition = new Vector3(100, 50, 0);
        Input.touches = new[] {
            new Touch { position = new Vector2(1, 2), deltaPosition = new Vector2(3, 4), phase = TouchPhase.Moved },
            new Touch { position = new Vector2(5, 6), deltaPosition = new Vector2(7, 8), phase = TouchPhase.Stationary } };
        Input.PressKey(KeyCode.Escape);
        Event.current.type = EventType.MouseDown;
        Engine.Frame();
        // Outside the Moved phase CsGetMoveTouchInfo gives no delta; CsGetTouchInfo still does.
        Assert.Equal("100,2,2,6,true,false,true;1,2,3,4;5,6,0,0;5,6,7,8", TestGame.Lua("seen"));
        NoErrors();
    }

    [Fact]
    public void LoadsResourcesAndBundles()
    {
        // The local b.unity3d written below holds 1, 2, 3 and this one holds 4, 5, 6, so web's 6
        // at index 2 can only come from the server.
        var server = new UpdateServer(new Dictionary<string, byte[]> { ["/b.unity3d"] = new byte[] { 4, 5, 6 } });
        server.Start(0);
        string proxy = Environment.GetEnvironmentVariable("http_proxy");
        try
        {
            // The web loads go through this proxy as absolute URLs, which the server answers by
            // their path: b.unity3d is found and none.unity3d gets 404.
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + server.Port);
            Start(@"function load()
  res = CsLoad('cfg'); none = CsLoad('nothing'); loc = CSLoader('b.unity3d', false); CSLoader('gone.unity3d', false)
  web = CSLoader('http://res.example/b.unity3d', true); miss = CSLoader('http://res.example/none.unity3d', true)
end
function check() local e = rec.events[1] local r = S(res.text, none, loc.isDone, CsGetValue(loc.mainAsset.bytes, 1),
  CsGetValue(web.mainAsset.bytes, 2), web.error, miss.mainAsset, miss.error ~= nil, #rec.events, e.obj, e.code) CsUnloadAsset(res) return S(r, CsIsNull(res)) end");
            Directory.CreateDirectory("Resources");
            File.WriteAllText("Resources/cfg.txt", "hello");
            File.WriteAllBytes("b.unity3d", new byte[] { 1, 2, 3 });
            TestGame.Lua("load()");
            Assert.True(TestGame.FramesUntil(() => (bool)TestGame.Lua("web.isDone and miss.isDone")));
            // One event is recorded, code 77 with no object, and after CsUnloadAsset res reads as
            // null.
            Assert.Equal("hello,nil,true,2,6,nil,nil,true,1,nil,77,true", TestGame.Lua("check()"));
            NoErrors();
        }
        finally
        {
            Environment.SetEnvironmentVariable("http_proxy", proxy);
            server.Stop();
        }
    }

    [Fact]
    public void BulletsArcToTheTargetAndEnd()
    {
        // b1 and b2 fly alike from src (0, 2, 0) to dst (10, 6, 0). InvalidBulletById(4) picks b3,
        // the only bullet given 4 as its second argument, before far moves from z 10 to 50. b4's
        // list is emptied by CleanAll.
        Start(@"function at(n, x, y, z) local g = Obj(n) CsSetPosition(g.transform, x, y, z) return g end
local list = Add(Obj('list'), 'BulletList'); other = Add(Obj('other'), 'BulletList')
local src, dst = at('src', 0, 2, 0), at('dst', 10, 6, 0); far = at('far', 0, 0, 10)
for i, n in ipairs({'b1', 'b2', 'b3', 'b4'}) do _G[n] = Obj(n) end
CsAddBullet(list, 1, 2, 1, 3, 0, 0, 0, 0, 0, 0, src, dst, b1); CsAddBullet(list, 1, 2, 1, 3, 0, 0, 0, 0, 0, 0, src, dst, b2)
CsAddBullet(list, 3, 4, 1, 0, 0, 0, 0, 0, 0, 0, src, far, b3); list:InvalidBulletById(4); CsSetPosition(far.transform, 0, 0, 50)
CsAddBullet(other, 1, 2, 1, 3, 0, 0, 0, 0, 0, 0, src, dst, b4); other:CleanAll()
function over() local t = {} for _, e in ipairs(rec.events) do t[#t + 1] = e.code .. CsGetName(e.obj) end return table.concat(t, ' ') end");
        float t0 = Time.time;
        GameObject b1 = (GameObject)TestGame.Lua("b1"), b3 = (GameObject)TestGame.Lua("b3");
        Assert.Equal(2, b1.transform.position.y);
        void At(float t, float x, float y)
        {
            while (Time.time < t0 + t - 0.001f) Engine.Frame();
            Assert.Equal(x, b1.transform.position.x, 3);
            Assert.Equal(y, b1.transform.position.y, 3);
        }
        At(0.5f, 5, 7); // half way at the top of the arc: 2 + (6 - 2) / 2 + 3
        Assert.Equal(5, b3.transform.position.z, 3); // its target's move came after InvalidBulletById
        At(1, 10, 6);
        Engine.Frame();
        Engine.Frame();
        // Every bullet over in one frame is reported once, walking back from the last added.
        Assert.Equal("25b3 25b2 25b1", TestGame.Lua("over()"));
        // Cleaned away before any frame, b4 never leaves x 0 and reports no 25.
        Assert.Equal(0, ((GameObject)TestGame.Lua("b4")).transform.position.x);
        NoErrors();
    }

    [Fact]
    public void ObjectEventsReachAppearEvent()
    {
        // BehaviourScript on a has self set to g, so the AnimationEvent sent to a is reported with
        // g; that is why no code in the expected text carries a '?'.
        Start(@"g = Obj('g')
for _, n in ipairs({'AwakeScript', 'EnableScript', 'UpdateScript', 'FixedUpdateScript', 'DisableScript', 'DestroyScript',
  'MouseDownScript', 'MouseUpScript', 'OnBecameVisibleScript', 'BecameInvisibleScript', 'ResetScript'}) do Add(g, n) end
a = Obj('a'); Add(a, 'BehaviourScript').self = g
function engine()
  for _, m in ipairs({'OnMouseDown', 'OnMouseUp', 'OnBecameVisible', 'OnBecameInvisible', 'Reset'}) do g:SendMessage(m) end
  a:SendMessage('AnimationEvent', 65); CsSetActive(g, false); CsDestroy(g)
end
function codes() local t = {} for _, e in ipairs(rec.events) do t[#t + 1] = (e.obj == g and '' or '?') .. e.code end return table.concat(t, ' ') end");
        Engine.Frame();
        TestGame.Lua("engine()");
        Engine.Frame();
        // In call order: 7 and 16 come as the Awake and Enable scripts are added, 6 and 9 from the
        // first frame, 12 to 15 and 11 from the five messages, 65 with the AnimationEvent's
        // argument, 17 on deactivation and 18 on destroy. The second frame adds no 6 or 9.
        Assert.Equal("7 16 6 9 12 13 14 15 11 65 17 18", TestGame.Lua("codes()"));
        NoErrors();
    }
}
