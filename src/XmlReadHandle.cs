/*
 * Parses XML from a file path, a string or a byte array into a SecurityElement tree with
 * Mono.Xml's SecurityParser, and adds extension helpers for reading attributes and first-level
 * children. File and byte input both go through BaseHelper.TrimBom2Utf8 and then into ReadString,
 * so every entry point ends in the same parser call. A failure comes back as null rather than as
 * an exception: a missing file and unparseable text both give null. Callers must check the result
 * for null before using the extension helpers on it.
 */
using System;
using System.IO;
using System.Security;
using Mono.Xml;

/// <summary>
/// XmlDocument 或者 XDocument (.NET 4.0)有严重GC残留问题
/// </summary>
public static class XmlReadHandle
{
    /// <summary>
    /// 读取xml文件
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public static SecurityElement ReadFile(string path)
    {
        // A missing path returns null without reading anything, the same result a parse failure
        // gives.
        if (File.Exists(path))
        {
            // BOM文件要处理
            string text = BaseHelper.TrimBom2Utf8(File.ReadAllBytes(path));
            return ReadString(text);
        }

        return null;
    }
    /// <summary>
    /// 读取一段xml文本
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    public static SecurityElement ReadString(string text)
    {
        SecurityElement result = null;
        // Any parser exception is swallowed here, so malformed XML yields null instead of
        // propagating.
        try
        {
            SecurityParser parser = new SecurityParser();
            parser.LoadXml(text);

            result = parser.ToXml();
        }
        catch (Exception)
        {
            result = null;
        }

        return result;
    }
    /// <summary>
    /// 读取一段xml字节序
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    public static SecurityElement ReadBytes(byte[] bytes)
    {
        // BOM文件要处理
        string text = BaseHelper.TrimBom2Utf8(bytes);
        return ReadString(text);
    }

    #region 返回值都要做空处理，不返回空值

    /// <summary>
    /// Never returns null for an absent attribute; for example, reading "id" from a node without it
    /// gives an empty string.
    /// </summary>
    public static string GetAttribute(this SecurityElement node, string name)
    {
        string value = node.Attribute(name);
        if(value != null)
        {
            return value;
        }

        return string.Empty;
    }
    /// <summary>
    /// 基本查找，子节点的第一层查找
    /// </summary>
    /// <param name="node"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    public static SecurityElement FindChildByName(this SecurityElement node, string name)
    {
        // Searches only the node's direct children, not deeper descendants.
        return node.SearchForChildByTag(name);
    }

    #endregion
}
