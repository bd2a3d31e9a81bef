/*
 * A fixed-size byte buffer for building and parsing binary messages, used from both C# and Lua.
 * Writes append at the write cursor mEnd and reads consume from the read cursor mStart, so length
 * is the count of unread bytes. JoinShort can also put a 16-bit value in front of the existing
 * data. Numbers are encoded with BitConverter, so they use the machine's byte order. Each Lua
 * wrapper takes the buffer from stack slot 1, reads its other arguments, pops them all, calls the
 * instance method and pushes any result.
 */
using UnityEngine;
using LuaInterface;

public class HHByteArray{
    /// <summary>
    /// Capacity is set once by the constructor and never grows, so a write past its end throws.
    /// </summary>
    public byte[] mByte;
    /// <summary>
    /// mStart is both the read position and the front of the data, and mEnd is one past the last
    /// written byte. Reads and writes expect mStart to stay at or below mEnd.
    /// </summary>
    private int mStart = 0;
    private int mEnd = 0;
    /// <summary>
    /// Takes a double so a Lua number can be passed straight in; the cast truncates, so 10.9 gives
    /// 10 bytes.
    /// </summary>
    public HHByteArray(double length) {
        mByte = new byte[(int)length];
    }
    public HHByteArray(int length) {
        mByte = new byte[length];
    }
    public void JoinShort(short value) {
        byte[] bytes = System.BitConverter.GetBytes(value);
        // If there are at least two free bytes before mStart, the value goes into that gap. For
        // example, mStart 4 writes bytes 2 and 3 and leaves mStart at 2.
        if (mStart > 1) {
            System.Array.Copy(bytes, 0, mByte, mStart - 2, 2);
            mStart -= 2;
        } else {
            // Otherwise bytes 0 to mEnd move two places right to open room at the front;
            // Array.Copy copies overlapping ranges correctly. With mStart 0 and mEnd 5, the data
            // moves to 2..6, the value fills 0..1, and mEnd becomes 7.
            System.Array.Copy(mByte, 0, mByte, 2, mEnd);
            System.Array.Copy(bytes, 0, mByte, mStart , 2);
            mEnd += 2;
        }
    }
    /// <summary>
    /// Writes the UTF-8 bytes plus a zero terminator, the form that ReadUTF() reads back.
    /// </summary>
    public void WriteUTF(string str) {
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
        int l = bytes.Length;
        System.Array.Copy(bytes, 0, mByte, mEnd , l);
        mEnd += l;
        WriteByte(0);
    }
    /// <summary>
    /// Writes a fixed-width field of exactly length bytes. Longer text is cut at the byte count,
    /// which can split a multi-byte character. For example, "abc" with length 5 writes 3 text bytes
    /// and 2 zeros, so mEnd moves 5.
    /// </summary>
    public void WriteUTF(string str, int length) {
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
        int l = bytes.Length;
        if (l > length) {
            l = length;
        }
        System.Array.Copy(bytes, 0, mByte, mEnd, l);
        mEnd += l;
        l = length - l;
        if (l > 0) {
            // A new array is zero-filled, so copying it adds the padding zeros.
            bytes = new byte[l];
            System.Array.Copy(bytes, 0, mByte, mEnd, l);
            mEnd += l;
        }
        // This zero lands at mEnd without moving mEnd, so the next write goes over it.
        mByte[mEnd] = 0;
    }
    public void WriteInt(int value) {
        byte[] bytes = System.BitConverter.GetBytes(value);
        System.Array.Copy(bytes, 0, mByte, mEnd, 4);
        mEnd += 4;
    }
    public void WriteShort(short value) {
        byte[] bytes = System.BitConverter.GetBytes(value);
        System.Array.Copy(bytes, 0, mByte, mEnd, 2);
        mEnd += 2;
    }
    public void WriteByte(byte value) {
        mByte[mEnd] = value;
        mEnd += 1;
    }
    public void WriteBytes(byte[] bytes) {
        int l = bytes.Length;
        System.Array.Copy(bytes, 0, mByte, mEnd, l);
        mEnd += l;
    }
    /// <summary>
    /// Reads up to and including the first 0 byte, so the terminator is consumed but left out of
    /// the string. With no terminator it takes everything up to mEnd.
    /// </summary>
    public string ReadUTF() {
        int len = 0;
        for (int i = mStart; i < mEnd; i++) {
            len ++;
            if (mByte[i] == 0) {
                break;
            }
        }
        // For example, bytes 'h', 'i', 0 give len 3, the string "hi", and move mStart 3.
        string str = System.Text.Encoding.UTF8.GetString(mByte, mStart, len).TrimEnd('\0');
        mStart += len;
        return str;
    }
    /// <summary>
    /// Reads exactly l bytes with no trimming, so zero padding from the fixed-width WriteUTF stays
    /// in the returned string.
    /// </summary>
    public string ReadUTF(int l) {
        string str = System.Text.Encoding.UTF8.GetString(mByte, mStart, l);
        mStart += l;
        return str;
    }
    public int ReadInt() {
        int result = System.BitConverter.ToInt32(mByte, mStart);
        mStart += 4;
        return result;
    }
    public short ReadShort() {
        short result = System.BitConverter.ToInt16(mByte, mStart);
        mStart += 2;
        return result;
    }
    /// <summary>
    /// Returns an int from 0 to 255, because byte is unsigned.
    /// </summary>
    public int ReadByte() {
        mStart += 1;
        return mByte[mStart - 1];
    }
    public bool ReadBool() {
        mStart += 1;
        // Any non-zero byte reads as true.
        return mByte[mStart - 1] == 0 ? false : true;
    }
    public byte[] Readbytes(int l) {
        byte[] bytes = new byte[l];
        System.Array.Copy(mByte, mStart, bytes, 0, l);
        mStart += l;
        return bytes;
    }
    /// <summary>
    /// Reads a short from the first two bytes of the given array and widens it to int with its sign
    /// kept.
    /// </summary>
    public static int BytesToShortInt(byte[] bytes) {
        return System.BitConverter.ToInt16(bytes, 0);
    }
    public void Clear() {
        mStart = 0;
        mEnd = 0;
    }
    public int length {
        get { 
            return mEnd - mStart;
        }
    }
    public int offset {
        get {
            return mStart;
        }
    }
    /// <summary>
    /// Moves mEnd forward without writing, so bytes copied straight into the public mByte count as
    /// written data.
    /// </summary>
    public void AddLength(int length) {
        mEnd = mEnd + length;
    }
    /// <summary>
    /// The argument count is popped before the call. The return value is the number of results left
    /// for Lua: 0 here, 1 for the readers.
    /// </summary>
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaJoinShort(System.IntPtr luaState) {
        int nargs = 2;
        HHByteArray hhByteArray = (HHByteArray)Lua.tonetobject(luaState, 1);
        // lua_tonumber gives a double, which this cast narrows to short.
        short value = (short)LuaDLL.lua_tonumber(luaState, 2);
        LuaDLL.lua_pop(luaState, nargs);
        hhByteArray.JoinShort(value);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaWriteUTF_1(System.IntPtr luaState) {
        int nargs = 2;
        HHByteArray hhByteArray = (HHByteArray)Lua.tonetobject(luaState, 1);
        string str = LuaDLL.lua_tostring(luaState, 2);       
        LuaDLL.lua_pop(luaState, nargs);
        hhByteArray.WriteUTF(str);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaWriteUTF_2(System.IntPtr luaState) {
        int nargs = 3;
        HHByteArray hhByteArray = (HHByteArray)Lua.tonetobject(luaState, 1);
        string str = LuaDLL.lua_tostring(luaState, 2);
        int l = (int)LuaDLL.lua_tonumber(luaState, 3);
        LuaDLL.lua_pop(luaState, nargs);
        hhByteArray.WriteUTF(str, l);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaWriteInt(System.IntPtr luaState) {
        int nargs = 2;
        HHByteArray hhByteArray = (HHByteArray)Lua.tonetobject(luaState, 1);
        int value = (int)LuaDLL.lua_tonumber(luaState, 2);
        LuaDLL.lua_pop(luaState, nargs);
        hhByteArray.WriteInt(value);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaWriteShort(System.IntPtr luaState) {
        int nargs = 2;
        HHByteArray hhByteArray = (HHByteArray)Lua.tonetobject(luaState, 1);
        short value = (short)LuaDLL.lua_tonumber(luaState, 2);
        LuaDLL.lua_pop(luaState, nargs);
        hhByteArray.WriteShort(value);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaWriteByte(System.IntPtr luaState) {
        int nargs = 2;
        HHByteArray hhByteArray = (HHByteArray)Lua.tonetobject(luaState, 1);
        byte value = (byte)LuaDLL.lua_tonumber(luaState, 2);
        LuaDLL.lua_pop(luaState, nargs);
        hhByteArray.WriteByte(value);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaWriteBytes(System.IntPtr luaState) {
        int nargs = 2;
        HHByteArray hhByteArray = (HHByteArray)Lua.tonetobject(luaState, 1);
        byte[] bytes = (byte[])Lua.tonetobject(luaState, 2);
        LuaDLL.lua_pop(luaState, nargs);
        hhByteArray.WriteBytes(bytes);
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaReadUTF_1(System.IntPtr luaState) {
        int nargs = 1;
        HHByteArray hhByteArray = (HHByteArray)Lua.tonetobject(luaState, 1);
        LuaDLL.lua_pop(luaState, nargs);
        // The arguments are popped first, so the pushed string is the only result on the stack.
        LuaDLL.lua_pushstring(luaState, hhByteArray.ReadUTF());
        return 1;
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaReadUTF_2(System.IntPtr luaState) {
        int nargs = 2;
        HHByteArray hhByteArray = (HHByteArray)Lua.tonetobject(luaState, 1);
        int l = (int)LuaDLL.lua_tonumber(luaState, 2);
        LuaDLL.lua_pop(luaState, nargs);
        LuaDLL.lua_pushstring(luaState, hhByteArray.ReadUTF(l));
        return 1;
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaReadInt(System.IntPtr luaState) {
        int nargs = 1;
        HHByteArray hhByteArray = (HHByteArray)Lua.tonetobject(luaState, 1);
        LuaDLL.lua_pop(luaState, nargs);
        LuaDLL.lua_pushnumber(luaState, hhByteArray.ReadInt());
        return 1;
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaReadShort(System.IntPtr luaState) {
        int nargs = 1;
        HHByteArray hhByteArray = (HHByteArray)Lua.tonetobject(luaState, 1);
        LuaDLL.lua_pop(luaState, nargs);
        LuaDLL.lua_pushnumber(luaState, hhByteArray.ReadShort());
        return 1;
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaReadByte(System.IntPtr luaState) {
        int nargs = 1;
        HHByteArray hhByteArray = (HHByteArray)Lua.tonetobject(luaState, 1);
        LuaDLL.lua_pop(luaState, nargs);
        LuaDLL.lua_pushnumber(luaState, hhByteArray.ReadByte());
        return 1;
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaReadBool(System.IntPtr luaState) {
        int nargs = 1;
        HHByteArray hhByteArray = (HHByteArray)Lua.tonetobject(luaState, 1);
        LuaDLL.lua_pop(luaState, nargs);
        // Pushed as a Lua boolean, not a number.
        LuaDLL.lua_pushboolean(luaState, hhByteArray.ReadBool());
        return 1;
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaReadbytes(System.IntPtr luaState) {
        int nargs = 2;
        HHByteArray hhByteArray = (HHByteArray)Lua.tonetobject(luaState, 1);
        int l = (int)LuaDLL.lua_tonumber(luaState, 2);
        LuaDLL.lua_pop(luaState, nargs);
        // The byte array reaches Lua as a .NET object reference, not as a Lua string.
        Lua.pushnetobject(luaState, hhByteArray.Readbytes(l));
        return 1;
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaClear(System.IntPtr luaState) {
        int nargs = 1;
        HHByteArray hhByteArray = (HHByteArray)Lua.tonetobject(luaState, 1);
        LuaDLL.lua_pop(luaState, nargs);
        hhByteArray.Clear();
        return 0;
    }
    [MonoPInvokeCallback(typeof(LuaCSFunction))]
    public static int LuaGetLength(System.IntPtr luaState) {
        int nargs = 1;
        HHByteArray hhByteArray = (HHByteArray)Lua.tonetobject(luaState, 1);
        LuaDLL.lua_pop(luaState, nargs);
        LuaDLL.lua_pushnumber(luaState, hhByteArray.length);
        return 1;
    }
   
}
