/*
 * Wraps a TCP socket for Lua. Connect starts an asynchronous connect with a timer-based timeout,
 * and Update, polled from Lua through LuaUpdate, turns connect results and incoming data into
 * calls of one Lua event function. Each incoming message has a 4-byte header whose length field is
 * XORed with key and the uppercrctab entry at reciveindex; once the body is complete, one short
 * read back from it is unmasked the same way. SendData masks three shorts of the outgoing array
 * with the entry at sendIndex. A body may arrive across several Update calls, with mMsgLength
 * holding the bytes still owed.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using LuaInterface;

public class HHSocket
{

	
	public Socket mSocket;
	/// <summary>
	/// Receive buffer of 30720 bytes; a header announcing a body larger than its free space closes
	/// the connection in Update.
	/// </summary>
	public  HHByteArray mMsg =new HHByteArray(10240*3);  
	/// <summary>
	/// Body bytes still to read for the current message; 0 means the next read is a new 4-byte
	/// header into bytes.
	/// </summary>
	int mMsgLength = 0;  
	/// <summary>
	/// 连接中
	/// </summary>
	public bool IsConnecting;
	/// <summary>
	/// 无法连接异常
	/// </summary>
	public string ConnectError;
	byte[] bytes = new byte[4];
	/// <summary>
	/// Lua function named AppearEvent that receives every event this class raises.
	/// </summary>
	LuaFunction mLuaFunc;
    /// <summary>
    /// The send and receive counters each pick the table entry for the next message in their
    /// direction, advance independently, and wrap at the table length; Reset zeroes them and key.
    /// </summary>
    public ushort key=0;
    public ushort sendIndex=0;
    public ushort reciveindex=0;
	
	public ushort[] uppercrctab =new ushort[]{
		41,18467,6334,26500,19169,15724,11478,29358,26962,24464,5705,28145,23281,16827,9961,491
		,2995,11942,4827,5436,32391,14604,3902,153,292,12382,17421,18716,19718,19895,5447,21726
		,14771,11538,1869,19912,25667,26299,17035,9894,28703,23811,31322,30333,17673,4664,15141,7711
		,28253,6868,25547,27644,32662,32757,20037,12859,8723,9741,27529,778,12316,3035,22190,1842
	};

	public HHSocket()
	{
		  mLuaFunc = LuaManager.GetFunction("AppearEvent");
		  mSocket = new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
	}
	/// <summary>
	/// 重置key index ...
	/// </summary>
	public void Reset()
	{
		key=0;
		sendIndex=0;
		reciveindex=0;
	}
	
	public void Connect(string ip, int port, int connectTime)
	{
		this.Reset ();
		try
		{
			IsConnecting = true;
			// A closed or failed socket cannot connect again, so a new one takes its place.
			if (!mSocket.Connected) mSocket = new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
			// ConnectCallback and the timeout run off the caller's thread and only set
			// ConnectError or IsConnecting; Update later reports the outcome to Lua.
			mSocket.BeginConnect(ip, port, ConnectCallback, mSocket);
			Action act = () =>
			{
				// Does nothing if the connect already succeeded or ConnectCallback already
				// recorded a failure.
				if (mSocket.Connected || !IsConnecting) return;
				ConnectError = "Socket Connect Error: Timeout!";
				IsConnecting = false;
				mSocket.Close();
			};
			SetTimeout(connectTime, act);
		}
		catch (Exception ex)
		{
			Debug.Log("Socket Connect Error:" + ex.ToString());
			LuaManager.CallFunction(mLuaFunc, this, LuaEventType.ConnectFailure);
		}
	}

	public static void SetTimeout(double interval, Action action)
	{
		System.Timers.Timer timer = new System.Timers.Timer(interval);
		// Disabling the timer on its first tick makes the action run once, after interval
		// milliseconds.
		timer.Elapsed += (sender, e) =>
		{
			timer.Enabled = false;
			action.Invoke();
		};
		timer.Enabled = true;
	}

	public void ConnectCallback(IAsyncResult asyncresult)
	{
		Socket t = asyncresult.AsyncState as Socket;
		if (t.Connected)
		{
			Debug.Log("Socket Connect Success!");
			mSocket.EndConnect(asyncresult);
		}
		else
		{
			// Skipped when the timeout has already closed the socket and set its own error, so
			// only one failure is reported.
			if (IsConnecting)
			{
				ConnectError = "Socket Connect Error: Failure!";
				IsConnecting = false;
			}
		}
	}

	public void SendData(HHByteArray byteArr)
	{  
		if (mSocket.Connected == false)
			return;
		
        try {
            short op = (short)(key ^ uppercrctab[sendIndex] ^ byteArr.ReadShort());
            short keyv = (short)(key ^ uppercrctab[sendIndex] ^ byteArr.ReadShort());
            short len = (short)(key ^ uppercrctab[sendIndex] ^ byteArr.ReadShort());


	        byteArr.JoinShort(len);
	        byteArr.JoinShort(keyv);
	        byteArr.JoinShort(op);

            // Advanced only after masking, so the next message uses the next table entry.
            sendIndex++;
            sendIndex=(ushort)(sendIndex%uppercrctab.Length);
            int count=mSocket.Send (byteArr.mByte, byteArr.offset, byteArr.length, SocketFlags.None);
            // Zero bytes sent is treated as a lost connection.
            if(count==0){
				LuaManager.CallFunction(mLuaFunc,this,LuaEventType.Disconnect);
			}


		} catch (Exception e) {
			LuaManager.CallFunction(mLuaFunc,this,LuaEventType.Disconnect,e.ToString());
		}
	}


	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int LuaSendData(IntPtr luaState)
	{
		HHSocket hh=(HHSocket)Lua.tonetobject(luaState,1);
		HHByteArray ba=(HHByteArray)Lua.tonetobject(luaState,2);
		// Both arguments are popped before sending; returning 0 tells Lua there are no results.
		LuaDLL.lua_pop(luaState, 2);
		hh.SendData(ba);
		return 0;
	}
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int LuaUpdate(IntPtr luaState)
	{
		HHSocket hh=(HHSocket)Lua.tonetobject(luaState,1);
		LuaDLL.lua_pop(luaState, 1);
		hh.Update();
		return 0;
	}
	/// <summary>
	/// <returns>The socket connected.</returns>
	/// <param name="luaState">Lua state.</param>
	/// </summary>
	[MonoPInvokeCallback(typeof(LuaCSFunction))]
	public static int LuaSocketConnected(IntPtr luaState)
	{
		HHSocket hh=(HHSocket)Lua.tonetobject(luaState,1);
		LuaDLL.lua_pop(luaState, 1);
		// Pushes the connection state as the single result.
		LuaDLL.lua_pushboolean(luaState, hh.mSocket.Connected);
		return 1;
	}
	public void Update()
	{
		if (ConnectError != null)
		{
			LuaManager.CallFunction(mLuaFunc, this, LuaEventType.ConnectFailure);
			ConnectError = null;
		}
		//连接成功
		if (IsConnecting && mSocket.Connected)
		{
			IsConnecting = false;
			LuaManager.CallFunction(mLuaFunc, this, LuaEventType.ConnectSuccess);
		}
		//接收消息
		if (mSocket.Connected == false)
			return;
		
		// A partly read body is continued before any new header is taken.
		if (mMsgLength > 0)
		{
			ReadMsg();
		}
		else
		{
			// Waits until more than 4 bytes are queued before taking a header.
			if (mSocket.Available > 4)
			{


				mSocket.Receive(bytes, 0, 4, SocketFlags.None);

				// The length is read in the machine's byte order; for example, a decoded field of
				// 20 minus the 4 header bytes leaves 16 body bytes.
				mMsgLength = BitConverter.ToInt16(bytes, 2);
                mMsgLength=(ushort)(key ^ uppercrctab[reciveindex] ^ mMsgLength);
                mMsgLength = mMsgLength - 4;
				mMsg.Clear();
				if (mMsgLength < 0 || mMsgLength > mMsg.mByte.Length - mMsg.length)
				{
					mMsgLength = 0;
					mSocket.Close();
					LuaManager.CallFunction(mLuaFunc, this, LuaEventType.Disconnect);
					return;
				}
				ReadMsg();

				
			}
		}
	}
	private void ReadMsg()
	{
		//判断是否读完
		if (mSocket.Available <= 0) return;
		// Each read takes the least of the bytes queued, Int16.MaxValue and what the body still
		// needs; the rest waits for later Update calls.
		int available = Math.Min(mSocket.Available,Int16.MaxValue);
		int length = mMsgLength > available ? available : mMsgLength;
		mSocket.Receive(mMsg.mByte, mMsg.length, length, SocketFlags.None);
		mMsg.AddLength(length);
		mMsgLength -= length;
		if(mMsgLength==0){
            mMsg.JoinShort((short)(key ^ uppercrctab[reciveindex] ^ mMsg.ReadShort()));
            reciveindex++;
            reciveindex=(ushort)(reciveindex%uppercrctab.Length);
			LuaManager.CallFunction(mLuaFunc, this, LuaEventType.ReciveData,mMsg);
			// Recursing into Update lets a further queued message be handled in the same call.
			Update();
		}
	}
}
