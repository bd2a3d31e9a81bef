// The game server connection from Lua: HHSocket made through cs_Base and polled by CsSocketUpdate,
// against a short stand-in server on 127.0.0.1.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// Drives HHSocket connections from Lua scripts against a TcpListener on loopback. The script polls
/// each socket from OnGUI, so socket events arrive on the frame loop. The Lua prelude wraps
/// AppearEvent to decode code-4 messages into "op:text" strings stored in got, and to call
/// onConnect on code 2; codes lists one socket's recorded events. On the wire every short of a
/// message is XORed with a mask taken from uppercrctab by message index, combined with sock.key
/// when one is set, and the peer task reads and writes with the same masks.
/// </summary>
public class SocketTests
{
    /// <summary>
    /// send writes the op, 9 and the length 7 + #text, then the text; the peer sees the text
    /// followed by one zero byte, so 'hi' arrives as the shorts 5 9 9 and the bytes hi\0.
    /// </summary>
    const string Lua = CsFunctionTests.Lib + @"
function OnGUI() CsSocketUpdate(sock) if bad then CsSocketUpdate(bad) end end
function send(op, text)
  local b = New('HHByteArray', 'int', 64)
  CsByteWriteShort(b, op); CsByteWriteShort(b, 9); CsByteWriteShort(b, 7 + #text); CsByteWriteUTF_1(b, text)
  CsSocketSendData(sock, b)
end
local record = AppearEvent
function AppearEvent(o, code, b)
  if code == 4 then b = CsByteReadShort(b) .. ':' .. CsByteReadUTF_1(b) got[#got + 1] = b end
  record(o, code, b)
  if code == 2 then onConnect() end
end
sock = cs_Base:InitClass('HHSocket'); got = {}
function codes(o) local t = {} for _, e in ipairs(rec.events) do if e.obj == o then t[#t + 1] = e.code .. (e.arg and '=' .. e.arg or '') end end return table.concat(t, ' ') end
";

    [Fact]
    public async Task ConnectsSendsAndReceivesFramedMessages()
    {
        const ushort Key = 0x1234;
        var server = Listen(out int port);
        // This listener is stopped at once, so its port refuses connections and bad must report
        // failure (code 3) instead of connecting.
        Listen(out int closed).Stop();
        TestGame.Start(Lua + $@"bad = cs_Base:InitClass('HHSocket')
function onConnect() sock.key = {Key} send(5, 'hi') end
sock:Connect('127.0.0.1', {port}, 3000); bad:Connect('127.0.0.1', {closed}, 3000)");
        ushort[] tab = ((HHSocket)TestGame.Lua("sock")).uppercrctab;
        var peer = Task.Run(() =>
        {
            using var c = server.AcceptTcpClient();
            var s = c.GetStream();
            // The first outgoing message uses index 0, and all three of its header shorts share
            // that one mask.
            ushort m = (ushort)(Key ^ tab[0]);
            string sent = Read(s, m) + " " + Read(s, m) + " " + Read(s, m) + " ";
            var text = new byte[3];
            s.ReadExactly(text);
            // Incoming messages keep their own index count, so the first two replies use tab[0]
            // and tab[1].
            Reply(s, (ushort)(Key ^ tab[0]), 7, "one");
            Reply(s, (ushort)(Key ^ tab[1]), 8, "two");
            Put(s, 0, 0);
            Put(s, (ushort)(Key ^ tab[2]), 2, 0); // length 2, under the header's own 4; a header is read once over 4 bytes wait
            return sent + Encoding.UTF8.GetString(text);
        });
        // Code 30 is raised by the bad length that the peer sends last.
        Assert.True(TestGame.FramesUntil(() => TestGame.Lua("codes(sock)").ToString().EndsWith("30")));
        Assert.Equal("5 9 9 hi\0", await peer);
        Assert.Equal("2 4=7:one 4=8:two 30|3|false", TestGame.Lua("codes(sock) .. '|' .. codes(bad) .. '|' .. tostring(CsSocketConnected(sock))"));
        // The bad length closed the socket; connecting again works.
        TestGame.Lua($"sock:Connect('127.0.0.1', {port}, 3000)");
        // The new connection records code 2 again after the earlier 30.
        Assert.True(TestGame.FramesUntil(() => TestGame.Lua("codes(sock)").ToString().EndsWith("30 2")));
        server.Stop();
    }

    [Fact]
    public async Task IndexesWrapAfter64Messages()
    {
        var server = Listen(out int port);
        TestGame.Start(Lua + $"function onConnect() for i = 1, 65 do send(i, '') end end sock:Connect('127.0.0.1', {port}, 3000)");
        ushort[] tab = ((HHSocket)TestGame.Lua("sock")).uppercrctab;
        var peer = Task.Run(() =>
        {
            using var c = server.AcceptTcpClient();
            var s = c.GetStream();
            var ops = new short[65];
            for (int i = 0; i < 65; i++)
            {
                // Each sent message carries its op first; the 5 bytes after it are the shorts 9
                // and 7 and the empty text's zero byte. Message 65 is read with tab[0], which
                // shows the index wrapping at 64.
                ops[i] = Read(s, tab[i % 64]);
                s.ReadExactly(new byte[5]);
            }
            // Replies also use tab[i % 64], so received indices wrap the same way; empty text
            // gives got entries such as '100:'.
            for (int i = 0; i < 65; i++) Reply(s, tab[i % 64], 100 + i, "");
            return ops;
        });
        Assert.True(TestGame.FramesUntil(() => (double)TestGame.Lua("#got") == 65));
        Assert.Equal(Enumerable.Range(1, 65).Select(i => (short)i), await peer);
        Assert.Equal(string.Join(" ", Enumerable.Range(100, 65).Select(i => i + ":")), TestGame.Lua("table.concat(got, ' ')"));
        server.Stop();
    }

    static TcpListener Listen(out int port)
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        port = ((IPEndPoint)l.LocalEndpoint).Port;
        return l;
    }

    /// <summary>
    /// Reads two bytes as a short in BitConverter's machine byte order and XORs them with the mask;
    /// a mask of 0 returns the raw value.
    /// </summary>
    static short Read(NetworkStream s, ushort mask) { var b = new byte[2]; s.ReadExactly(b); return (short)(mask ^ BitConverter.ToInt16(b)); }

    static void Put(NetworkStream s, ushort mask, params int[] shorts)
    {
        // Each value is cut to a short, XORed with the mask and written as two bytes in
        // BitConverter's order.
        foreach (int v in shorts) s.Write(BitConverter.GetBytes((short)(mask ^ v)));
    }

    // A message as HHSocket.Update reads it: a header whose second short is the whole length, then the
    // body whose first short is scrambled the same way.
    static void Reply(NetworkStream s, ushort mask, int op, string text)
    {
        byte[] body = Encoding.UTF8.GetBytes(text + "\0");
        Put(s, 0, 0);
        // The first header short goes out unmasked as 0; the length counts the 4 header bytes, the
        // op and the body, so "one" gives 6 + 4 = 10.
        Put(s, mask, 6 + body.Length, op);
        s.Write(body);
    }
}
