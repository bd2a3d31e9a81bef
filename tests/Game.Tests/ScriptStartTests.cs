// The script start in LuaManager, script errors, the reflection bridge and Lua callbacks into .NET.
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts the game from inline scripts or packed bundles and checks what the start leaves in Lua.
/// It covers the bridge globals, require of packed modules, OnGUI calls, logged script errors with
/// tracebacks, reflection through cs_Base, and argument boxing and conversion. It also covers Lua
/// functions or tables passed where .NET wants a delegate or an interface. Printed swaps
/// Console.Out for the start and puts it back even if the start throws.
/// </summary>
public class ScriptStartTests
{
    static object L(string expr) => TestGame.Lua(expr);

    static string Printed(Action start)
    {
        var output = new StringWriter();
        TextWriter was = Console.Out;
        Console.SetOut(output);
        try { start(); }
        finally { Console.SetOut(was); }
        return output.ToString();
    }

    [Fact]
    public void StartRunsInitWithGlobalsRequireAndGui()
    {
        TestGame.Start(@"
rec.globals = type(cs_Base) == 'userdata' and type(CsFindType) == 'function' and type(CsSetFontSize) == 'function'
rec.v = require('t3.start').v
function OnGUI() rec.gui = (rec.gui or 0) + 1 end", ("t3.start", "module('t3.start', package.seeall)\nv = 42"));
        Assert.Equal(true, L("rec.globals"));
        Assert.Equal(42.0, L("rec.v"));
        Assert.True(TestGame.FramesUntil(() => L("rec.gui") != null));
    }

    [Fact]
    public void StartReadsResourcesWhenResHasNoBundles()
    {
        TestGame.NewFolder();
        byte[][] b = TestGame.Pack(("LuaScript.init", TestGame.Prelude + "rec.from = 'Resources'"));
        Directory.CreateDirectory("Resources");
        // Only Resources holds the bundles, as 11.bytes and 22.bytes, while ResPath points at a
        // res/ with none, so the init script that sets rec.from has to come from Resources.
        File.WriteAllBytes("Resources/11.bytes", b[0]);
        File.WriteAllBytes("Resources/22.bytes", b[1]);
        Config.ResPath = "res/";
        TestGame.StartLevel1();
        Assert.Equal("Resources", L("rec.from"));
    }

    [Fact]
    public void EngineErrorReachesErrorLogAndUnknownModuleGoesOn()
    {
        string printed = Printed(() => TestGame.Start(@"
local m = require 't3.none'
rec.goesOn = m == nil
local go = cs_Base:InitClass('UnityEngine.GameObject', CsInitObjectArr('string', 'boom'))
go:AddComponent(CsFindType('UpdateScript'))
rec.events = false -- the engine's Update now fails in AppearEvent"));
        // The unknown module is reported on the console and require returns nil, so the script
        // runs on to set rec.goesOn.
        Assert.Contains("not find t3.none", printed);
        Assert.Equal(true, L("rec.goesOn"));
        Assert.True(TestGame.FramesUntil(() => (double)L("#rec.errors") > 0));
        string err = (string)L("rec.errors[1]");
        Assert.Contains("table expected", err);
        // The logged text names the Lua error, carries a traceback and does not end with a line of
        // just nil.
        Assert.DoesNotMatch("\nnil$", err);
        Assert.Contains("stack traceback", err);
    }

    [Fact]
    public void BridgeMakesAndCallsObjectsAndFailuresGiveNil()
    {
        string printed = Printed(() => TestGame.Start(@"
local sb = cs_Base:InitClass('System.Text.StringBuilder', CsInitObjectArr('string', 'ab'))
cs_Base:RunFunc('System.Text.StringBuilder', 'Append', sb, CsInitObjectArr('int', 5))
rec.sb = sb:ToString()
rec.max = cs_Base:RunStaticFunc('System.Math', 'Max', CsInitObjectArr('int', 3, 'int', 9))
local list = CsInitClass(CsFindType('System.Collections.Generic.List`1[System.String]'), CsInitObjectArr())
list:Add('x')
rec.count = list.Count
rec.bytes = CsGetValue(CsFindType('System.Text.Encoding').UTF8:GetBytes('AB'), 1)
rec.stack = { CsCheckStack(1, 'a') }
rec.pushed = select('#', CsPushStack(1))
rec.len, rec.sub = CsStringLength('h\195\169llo'), CsStringSub('abcdef', 1, 3)
rec.slen = cs_Base:StringLength('h\195\169llo')
CsPrint('printed')
rec.bad = tostring(cs_Base:RunStaticFunc('System.Math', 'NoSuch', CsInitObjectArr()))
rec.noType = tostring(cs_Base:InitClass('No.Such.Type'))
cs_Base:SetFieldOrProperty(CsFindType('Config'), 'VersionName', '9.9')
cs_Base:SetFieldOrProperty(CsFindType('Config'), 'NoSuch', 1)"));
        Assert.Contains("printed\n", printed);
        Assert.Equal("ab5", L("rec.sb"));
        Assert.Equal(9.0, L("rec.max"));
        Assert.Equal(1.0, L("rec.count"));
        // UTF-8 'AB' is 65, 66, so CsGetValue counts from 0.
        Assert.Equal(66.0, L("rec.bytes"));
        Assert.Equal("1 a", L("rec.stack[1] .. ' ' .. rec.stack[2]"));
        Assert.Equal(0.0, L("rec.pushed"));
        // CsStringLength counts the five characters of 'héllo', not its six bytes, and
        // CsStringSub('abcdef', 1, 3) takes three characters from index 1.
        Assert.Equal("5 bcd 5", L("rec.len .. ' ' .. rec.sub .. ' ' .. rec.slen"));
        Assert.Equal("9.9", Config.VersionName);
        Assert.Equal("nil nil", L("rec.bad .. ' ' .. rec.noType"));
        // Each failed call gives nil and adds one error, three in all, in call order.
        Assert.Equal(3.0, L("#rec.errors"));
        Assert.Contains("RunStaticFunc Error:System.Math NoSuch", (string)L("rec.errors[1]"));
        Assert.Contains("InitClass Error:No.Such.Type", (string)L("rec.errors[2]"));
        Assert.Contains("SetFieldOrProperty Error", (string)L("rec.errors[3]"));
        TestGame.FramesUntil(() => Time.time > 0);
        Assert.Equal((double)Time.time, L("CsGetTime()"));
        // Config.VersionName is static and outlives the test, so it is set to 1.6 again.
        Config.VersionName = "1.6";
    }

    [Fact]
    public void LuaFunctionAndTableServeAsDelegateAndInterface()
    {
        // ForEach gets a Lua function as its delegate. The first Sort gets a table whose Compare
        // field serves as the comparer, and b - a gives 3,2,1. The second Sort gets a function as
        // the comparison.
        TestGame.Start(@"
local l = cs_Base:InitClass('System.Collections.Generic.List`1[System.Int32]')
l:Add(3) l:Add(1) l:Add(2)
local function dump() local t = {} l:ForEach(function(x) table.insert(t, x) end) return table.concat(t, ',') end
l:Sort({ Compare = function(self, a, b) return b - a end })
rec.desc = dump()
l:Sort(function(a, b) return a - b end)
rec.asc = dump()");
        Assert.Equal("3,2,1", L("rec.desc"));
        Assert.Equal("1,2,3", L("rec.asc"));
    }

    [Fact]
    public void FileListIsReadAfterTheHeaderAndALoadedModuleIsNotRunAgain()
    {
        TestGame.NewFolder();
        byte[][] b = TestGame.Pack(("t3.once", "module('t3.once', package.seeall)\n_G.loads = (_G.loads or 0) + 1"),
            ("LuaScript.init", TestGame.Prelude + "local a, b = require 't3.once', require 't3.once'\nrec.loads = a == b and loads"));
        // The first 998 bytes of bundle 22 are overwritten and the start still finds
        // LuaScript.init, so they are not read for the file list. Requiring twice returns the same
        // table, and the module body runs once.
        Array.Fill(b[1], (byte)0xAB, 0, 998);
        Directory.CreateDirectory("res");
        File.WriteAllBytes("res/11", b[0]);
        File.WriteAllBytes("res/22", b[1]);
        Config.ResPath = "res/";
        TestGame.StartLevel1();
        Assert.Equal(1.0, L("rec.loads"));
    }

    [Fact]
    public void InitObjectArrBoxesByTypeNameAndDropsAnOddLastItem()
    {
        TestGame.Start("arr = CsInitObjectArr('byte', 1, 'short', 2, 'int', 3.7, 'double', 4.5, 'float', 5.5, 'bool', true, 'string', 7, 'other', 8, 'x', cs_Base, 'int')");
        object[] arr = (object[])L("arr");
        // Pairs box by type name: 3.7 as int becomes 3 and 7 as string becomes '7'. An unknown
        // type name keeps the Lua number 8.0, or the object cs_Base itself. The lone 'int' at the
        // end has no value and is dropped, leaving 9 items.
        Assert.Equal(new object[] { (byte)1, (short)2, 3, 4.5, 5.5f, true, "7", 8.0 }, arr[..8]);
        Assert.IsType<BaseManager>(arr[8]);
        Assert.Equal(9, arr.Length);
    }

    [Fact]
    public void ConvertArgsConvertsThePairedArgumentsOnly()
    {
        TestGame.Start(@"
local parse = CsInitObjectArr('string', 'System.Int32', 'string', 'Parse', 'string', 'System.Int32', 'string', 'Parse')
rec.clamp = cs_Base:RunStaticFunc('System.Math', 'Clamp', CsInitObjectArr('string', '-7', 'string', '0', 'int', 5), parse)
cs_Base:SetFieldOrProperty(CsFindType('UnityEngine.Screen'), 'sleepTimeout', 5, CsInitObjectArr('string', 'System.Convert', 'string', 'ToInt32'))");
        // The two converter pairs run Int32.Parse on the first two arguments only, so Clamp gets
        // -7, 0 and the int 5 and gives 0. Convert.ToInt32 turns the Lua 5 into the int that
        // sleepTimeout holds.
        Assert.Equal(0.0, L("rec.clamp"));
        Assert.Equal(5, Screen.sleepTimeout);
        Assert.Equal(0.0, L("#rec.errors"));
    }

    [Fact]
    public void BridgePicksTheFittingOverloadAndFillsOptionalParameters()
    {
        TestGame.Start(@"
rec.max = CsFindType('System.Math').Max(2, 7.5) .. ' ' .. CsFindType('System.Math').Max(300, -1)
rec.cat = cs_Base:RunStaticFunc('System.String', 'Concat', cs_Base:NewObjectArr(2, 'x', 7))
rec.sb = cs_Base:InitClass('System.Text.StringBuilder'):Append('q'):ToString()");
        // Max(2, 7.5) has to take the double overload to give 7.5.
        Assert.Equal("7.5 300", L("rec.max"));
        Assert.Equal("x7", L("rec.cat"));
        Assert.Equal("q", L("rec.sb"));
    }
}
