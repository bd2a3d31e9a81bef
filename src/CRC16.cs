using LuaInterface;

/// <summary>
/// Running CRC-16/CCITT-FALSE (polynomial 0x1021, start 0xFFFF) over the bytes fed since the last
/// reset. "123456789" gives 0x29B1.
/// </summary>
public class CRC16 {
	private static int mCrc = 0xFFFF;

	/// <summary>
	/// Feeds the unread bytes of an HHByteArray without moving its read cursor and returns the
	/// running value.
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int LuaCrc(System.IntPtr luaState) {
		int nargs = 1;
		HHByteArray hhByteArray = (HHByteArray)Lua.tonetobject(luaState, 1);
		LuaDLL.lua_pop(luaState, nargs);
		byte[] bytes = hhByteArray.mByte;
		int end = hhByteArray.offset + hhByteArray.length;
		for (int i = hhByteArray.offset; i < end; i++) {
			mCrc ^= bytes[i] << 8;
			for (int j = 0; j < 8; j++) {
				mCrc = (mCrc & 0x8000) != 0 ? ((mCrc << 1) ^ 0x1021) & 0xFFFF : (mCrc << 1) & 0xFFFF;
			}
		}
		LuaDLL.lua_pushnumber(luaState, mCrc);
		return 1;
	}

	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int LuaReset(System.IntPtr luaState) {
		mCrc = 0xFFFF;
		return 0;
	}
}
