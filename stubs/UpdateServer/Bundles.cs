// A stand-in for the game's update server: packs Lua scripts into the bundles 11 and 22 and builds version packages.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Packs the .lua files, sorted by ordinal path, into a script bundle of shifted bytes and an index
/// bundle that starts with zero padding and then holds, per module, a length, then the shifted
/// dotted name and start and end offsets.
/// </summary>
public static class Bundles
{
    const int ListPadding = 998;
    const byte Shift = 55;

    /// <summary>Packs every *.lua file under the folder; returns { bundle 11, bundle 22 }.</summary>
    public static byte[][] Pack(string scriptsFolder)
    {
        string[] files = Directory.GetFiles(scriptsFolder, "*.lua", SearchOption.AllDirectories);
        Array.Sort(files, StringComparer.Ordinal);
        MemoryStream scripts = new MemoryStream();
        MemoryStream list = new MemoryStream();
        list.Write(new byte[ListPadding], 0, ListPadding);
        foreach (string file in files)
        {
            string relative = Path.GetRelativePath(scriptsFolder, file).Replace('\\', '/');
            string module = relative.Substring(0, relative.Length - 4).Replace('/', '.');
            int start = (int)scripts.Length;
            WriteShifted(scripts, File.ReadAllBytes(file));
            int end = (int)scripts.Length;

            byte[] name = Encoding.UTF8.GetBytes(module);
            WriteInt(list, name.Length + 8);
            WriteShifted(list, name);
            WriteShifted(list, BitConverter.GetBytes(start));
            WriteShifted(list, BitConverter.GetBytes(end));
        }
        return new byte[][] { scripts.ToArray(), list.ToArray() };
    }

    /// <summary>A version package: per file int32 name size, name, int32 path size, path, int32 size, bytes.</summary>
    public static byte[] Package(params (string path, string name, byte[] data)[] files)
    {
        MemoryStream package = new MemoryStream();
        foreach (var file in files)
        {
            byte[] name = Encoding.UTF8.GetBytes(file.name);
            byte[] path = Encoding.UTF8.GetBytes(file.path);
            WriteInt(package, name.Length);
            package.Write(name, 0, name.Length);
            WriteInt(package, path.Length);
            package.Write(path, 0, path.Length);
            WriteInt(package, file.data.Length);
            package.Write(file.data, 0, file.data.Length);
        }
        return package.ToArray();
    }

    static void WriteInt(Stream stream, int value)
    {
        stream.Write(BitConverter.GetBytes(value), 0, 4);
    }

    static void WriteShifted(Stream stream, byte[] bytes)
    {
        foreach (byte b in bytes)
            stream.WriteByte((byte)(b + Shift));
    }
}
