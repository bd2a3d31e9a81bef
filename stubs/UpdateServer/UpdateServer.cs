// A stand-in for the game's update server: a loopback HTTP proxy that serves given files and takes crash reports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Accepts loopback connections on a background thread and serves each one on a task. It reads the
/// header byte by byte, then exactly Content-Length body bytes. A POST to a path ending in
/// errorCollect.php has its errorInfo field stored. Other paths are served from the file map, with
/// absolute proxy URLs cut to their path and queries dropped, or else answered with 404.
/// </summary>
public class UpdateServer
{
    readonly Dictionary<string, byte[]> files;
    readonly List<string> crashReports = new List<string>();
    TcpListener listener;

    public UpdateServer(IDictionary<string, byte[]> files)
    {
        this.files = new Dictionary<string, byte[]>(files);
    }

    public int Port { get; private set; }

    /// <summary>The errorInfo texts posted to errorCollect.php so far.</summary>
    public string[] CrashReports
    {
        get { lock (crashReports) return crashReports.ToArray(); }
    }

    /// <summary>Listens on 127.0.0.1:port (0 = a free port).</summary>
    public void Start(int port)
    {
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        Thread thread = new Thread(AcceptLoop);
        thread.IsBackground = true;
        thread.Start();
    }

    public void Stop()
    {
        listener.Stop();
    }

    void AcceptLoop()
    {
        try
        {
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => Serve(client));
            }
        }
        catch (SocketException) { }
        catch (ObjectDisposedException) { }
    }

    void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            try
            {
                string[] lines = ReadHeader(stream).Split("\r\n");
                string[] request = lines[0].Split(' ');
                int length = 0;
                foreach (string line in lines)
                    if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        length = int.Parse(line.Substring(15).Trim());
                byte[] body = new byte[length];
                stream.ReadExactly(body, 0, length);

                string target = request[1];
                string path = target.StartsWith("/") ? target.Split('?')[0] : new Uri(target).AbsolutePath;
                byte[] data;
                if (request[0] == "POST" && path.EndsWith("errorCollect.php"))
                {
                    string info = Form(Encoding.UTF8.GetString(body), "errorInfo");
                    lock (crashReports) crashReports.Add(info);
                    Console.WriteLine("crash report: " + info);
                    Answer(stream, "200 OK", new byte[0]);
                }
                else if (files.TryGetValue(path, out data))
                    Answer(stream, "200 OK", data);
                else
                    Answer(stream, "404 Not Found", new byte[0]);
            }
            catch (IOException) { }
        }
    }

    static string ReadHeader(Stream stream)
    {
        StringBuilder header = new StringBuilder();
        int b;
        while (!header.ToString().EndsWith("\r\n\r\n") && (b = stream.ReadByte()) != -1)
            header.Append((char)b);
        return header.ToString();
    }

    static string Form(string body, string field)
    {
        foreach (string pair in body.Split('&'))
        {
            string[] kv = pair.Split('=', 2);
            if (WebUtility.UrlDecode(kv[0]) == field)
                return kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : string.Empty;
        }
        return null;
    }

    static void Answer(Stream stream, string status, byte[] body)
    {
        string head = "HTTP/1.1 " + status + "\r\nContent-Type: application/octet-stream\r\nContent-Length: "
            + body.Length + "\r\nConnection: close\r\n\r\n";
        byte[] headBytes = Encoding.ASCII.GetBytes(head);
        stream.Write(headBytes, 0, headBytes.Length);
        stream.Write(body, 0, body.Length);
        stream.Flush();
    }
}
