/*
 * One virtual file package: an index of named entries followed by their bytes, read from a stream
 * that stays open until Unload. Entries are looked up by full name, e.g. "LuaScript/Boot.lua".
 *
 * On-disk format (little-endian, as System.IO.BinaryWriter writes it):
 *   int32 count
 *   count times: int32 nameLength, nameLength bytes of UTF-8 name ('/'-separated path starting
 *                with the package name), int64 offset (from the start of the file), int64 size
 *   then the entries' bytes, each at its offset.
 * The build packs StreamingAssets/LuaScript this way into the LuaScript package BDFileDef lists.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

public class VFSPackage
{
    FileStream stream;
    Dictionary<string, VFSNode> nodes = new Dictionary<string, VFSNode>();

    public void Load(FileStream fs)
    {
        Unload();
        stream = fs;
        try
        {
            BinaryReader reader = new BinaryReader(fs, Encoding.UTF8);
            int count = reader.ReadInt32();
            if (count < 0)
                throw new InvalidDataException("negative count");

            for (int i = 0; i < count; i++)
            {
                int nameLength = reader.ReadInt32();
                if (nameLength < 0 || nameLength > fs.Length)
                    throw new InvalidDataException("bad name length");

                string name = Encoding.UTF8.GetString(reader.ReadBytes(nameLength));
                long offset = reader.ReadInt64();
                long size = reader.ReadInt64();
                if (offset < 0 || size < 0 || offset + size > fs.Length)
                    throw new InvalidDataException("entry out of range: " + name);

                nodes[name] = new VFSNode(offset, size);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("VFSPackage, bad package {0}: {1}", fs.Name, e.Message));
            nodes.Clear();
        }
    }

    // null when the package holds no such entry.
    public byte[] ReadBytes(string filename)
    {
        VFSNode node;
        if (stream == null || !nodes.TryGetValue(filename, out node))
            return null;

        byte[] buffer = new byte[node.size];
        stream.Seek(node.offset, SeekOrigin.Begin);
        int read = 0;
        while (read < buffer.Length)
        {
            int n = stream.Read(buffer, read, buffer.Length - read);
            if (n <= 0)
                return null;
            read += n;
        }
        return buffer;
    }

    // Empty when the package holds no such entry.
    public string ReadText(string filename)
    {
        byte[] buffer = ReadBytes(filename);
        if (buffer == null)
            return string.Empty;

        return BaseHelper.TrimBom2Utf8(buffer);
    }

    public void Unload()
    {
        if (stream != null)
        {
            stream.Close();
            stream = null;
        }
        nodes.Clear();
    }
}
