/*
 * Makes Unity GUI style fields settable from Lua. init, which needs LuaManager.luaState to be
 * ready, wraps each static callback in a LuaCSFunction delegate, pushes it onto the Lua stack and
 * binds it to a global name, so Lua scripts can call, for example, CsSetFontSize(style, 14). Each
 * callback reads the target object from stack slot 1 and its values from the slots after it, pops
 * those arguments, writes the field and returns 0, meaning no results go back to Lua.
 */
using System;
using UnityEngine;
using LuaInterface;

public class StyleManager
{

  /// <summary>
  /// The delegates are kept in static fields so they stay reachable for as long as Lua can call
  /// through the function pointers pushed in init; a delegate referenced only from native code
  /// could be garbage collected.
  /// </summary>
  private static LuaCSFunction CsSetBackground;
  private static LuaCSFunction CsSetCextColor;
  private static LuaCSFunction CsSetClipping;
  private static LuaCSFunction CsSetAlignment;
  private static LuaCSFunction CsSetFontSize;
  private static LuaCSFunction CsSetRichText;
  private static LuaCSFunction CsSetFontStyle;
  private static LuaCSFunction CsSetWordWrap;
  private static LuaCSFunction CsSetFont;
  private static LuaCSFunction CsSetRectOffset;
  // Use this for initialization
  public static void init()
  {
    CsSetBackground = new LuaCSFunction(SetBackground);
    LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetBackground);
    LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetBackground");

    // SetTextColor is published under the global name CsSetCextColor, which is the name Lua
    // scripts must use to reach it.
    CsSetCextColor = new LuaCSFunction(SetTextColor);
    LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetCextColor);
    LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetCextColor");

    CsSetClipping = new LuaCSFunction(SetClipping);
    LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetClipping);
    LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetClipping");

    CsSetAlignment = new LuaCSFunction(SetAlignment);
    LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetAlignment);
    LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetAlignment");

    CsSetFontSize = new LuaCSFunction(SetFontSize);
    LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetFontSize);
    LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetFontSize");

    CsSetRichText = new LuaCSFunction(SetRichText);
    LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetRichText);
    LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetRichText");

    CsSetFontStyle = new LuaCSFunction(SetFontStyle);
    LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetFontStyle);
    LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetFontStyle");

    CsSetWordWrap = new LuaCSFunction(SetWordWrap);
    LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetWordWrap);
    LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetWordWrap");

    CsSetFont = new LuaCSFunction(SetFont);
    LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetFont);
    LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetFont");

    CsSetRectOffset = new LuaCSFunction(SetRectOffset);
    LuaDLL.lua_pushstdcallcfunction(LuaManager.luaState, CsSetRectOffset);
    LuaDLL.lua_setglobal(LuaManager.luaState, "CsSetRectOffset");


  }

  /// <summary>
  /// Marks the method as called from native code, which Mono AOT builds need for static methods
  /// passed as a LuaCSFunction.
  /// </summary>
  [MonoPInvokeCallback(typeof(LuaCSFunction))]
  static int SetBackground(IntPtr luaState)
  {
    GUIStyleState style = (GUIStyleState)Lua.tonetobject(luaState, 1);
    Texture2D tex = (Texture2D)Lua.tonetobject(luaState, 2);
    LuaDLL.lua_pop(luaState, 2);
    style.background = tex;
    return 0;
  }

  [MonoPInvokeCallback(typeof(LuaCSFunction))]
  static int SetTextColor(IntPtr luaState)
  {
    GUIStyleState style = (GUIStyleState)Lua.tonetobject(luaState, 1);
    Color color = (Color)Lua.tonetobject(luaState, 2);
    LuaDLL.lua_pop(luaState, 2);
    // Color is a struct, so unboxing copies it and later changes to the Lua-side value do not
    // reach style.textColor.
    style.textColor = color;
    return 0;
  }

  [MonoPInvokeCallback(typeof(LuaCSFunction))]
  static int SetClipping(IntPtr luaState)
  {
    GUIStyle style = (GUIStyle)Lua.tonetobject(luaState, 1);
    // Unboxing with (int) succeeds only if tonetobject returned a boxed int; any other boxed type,
    // such as a double, throws InvalidCastException before the enum cast happens.
    TextClipping tc = (TextClipping)(int)Lua.tonetobject(luaState, 2);
    LuaDLL.lua_pop(luaState, 2);
    style.clipping = tc;
    return 0;
  }

  [MonoPInvokeCallback(typeof(LuaCSFunction))]
  static int SetAlignment(IntPtr luaState)
  {
    GUIStyle style = (GUIStyle)Lua.tonetobject(luaState, 1);
    TextAnchor ta = (TextAnchor)(int)Lua.tonetobject(luaState, 2);
    LuaDLL.lua_pop(luaState, 2);
    style.alignment = ta;
    return 0;
  }
  [MonoPInvokeCallback(typeof(LuaCSFunction))]
  static int SetFontSize(IntPtr luaState)
  {
    GUIStyle style = (GUIStyle)Lua.tonetobject(luaState, 1);
    // The Lua number is truncated toward zero by the cast, so 12.9 becomes font size 12.
    int fontSize = (int)LuaDLL.lua_tonumber(luaState, 2);
    LuaDLL.lua_pop(luaState, 2);
    style.fontSize = fontSize;
    return 0;
  }

  [MonoPInvokeCallback(typeof(LuaCSFunction))]
  static int SetRichText(IntPtr luaState)
  {
    GUIStyle style = (GUIStyle)Lua.tonetobject(luaState, 1);
    // Follows Lua truthiness: only nil and false give false, so a Lua 0 still enables rich text.
    bool enable = LuaDLL.lua_toboolean(luaState, 2);
    LuaDLL.lua_pop(luaState, 2);
    style.richText = enable;
    return 0;
  }

  [MonoPInvokeCallback(typeof(LuaCSFunction))]
  static int SetFontStyle(IntPtr luaState)
  {
    GUIStyle style = (GUIStyle)Lua.tonetobject(luaState, 1);
    FontStyle fs = (FontStyle)(int)Lua.tonetobject(luaState, 2);
    LuaDLL.lua_pop(luaState, 2);
    style.fontStyle = fs;
    return 0;
  }

  [MonoPInvokeCallback(typeof(LuaCSFunction))]
  static int SetWordWrap(IntPtr luaState)
  {
    GUIStyle style = (GUIStyle)Lua.tonetobject(luaState, 1);
    bool enable = LuaDLL.lua_toboolean(luaState, 2);
    LuaDLL.lua_pop(luaState, 2);
    style.wordWrap = enable;
    return 0;
  }

  [MonoPInvokeCallback(typeof(LuaCSFunction))]
  static int SetFont(IntPtr luaState)
  {
    GUIStyle style = (GUIStyle)Lua.tonetobject(luaState, 1);
    Font tf = (Font)Lua.tonetobject(luaState, 2);
    LuaDLL.lua_pop(luaState, 2);
    style.font = tf;
    return 0;
  }

  [MonoPInvokeCallback(typeof(LuaCSFunction))]
  static int SetRectOffset(IntPtr luaState)
  {
    // Slots 2 to 5 are read in the order top, bottom, left, right, so CsSetRectOffset(ro, 1, 2, 3,
    // 4) sets top 1, bottom 2, left 3 and right 4; all five arguments are popped afterwards.
    RectOffset ro = (RectOffset)Lua.tonetobject(luaState, 1);
    int top = (int)LuaDLL.lua_tonumber(luaState, 2);
    int bottom = (int)LuaDLL.lua_tonumber(luaState, 3);
    int left = (int)LuaDLL.lua_tonumber(luaState, 4);
    int right = (int)LuaDLL.lua_tonumber(luaState, 5);
    LuaDLL.lua_pop(luaState, 5);
    ro.top = top;
    ro.bottom = bottom;
    ro.left = left;
    ro.right = right;
    return 0;
  }
}
