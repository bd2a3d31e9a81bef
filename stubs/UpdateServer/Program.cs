// A stand-in for the game's update server: UpdateServer <port> <scripts folder>.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

/// <summary>
/// Packs the scripts folder into two bundles and serves a version list and one package under three
/// folders.
/// </summary>
static class Program
{
    const string AppVersion = "1.2.1.6";
    const string NewVersion = "1.2.1.7";

    static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: UpdateServer <port> <scripts folder>");
            return 1;
        }
        byte[][] bundles = Bundles.Pack(args[1]);
        byte[] package = Bundles.Package(("", "11", bundles[0]), ("", "22", bundles[1]));
        byte[] versions = Encoding.UTF8.GetBytes(AppVersion + "|1\n" + NewVersion + "|1");

        Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
        foreach (string folder in new[] { "/pc/version/", "/version/", "/ios/version/" })
        {
            files[folder + "version.bytes"] = versions;
            files[folder + NewVersion + ".bytes"] = package;
        }
        UpdateServer server = new UpdateServer(files);
        server.Start(int.Parse(args[0]));
        Console.WriteLine("update server listening on 127.0.0.1:" + server.Port + " (use it as http_proxy)");
        Thread.Sleep(Timeout.Infinite);
        return 0;
    }
}
