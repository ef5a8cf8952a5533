/*
 * Parses comma-separated vectors and applies position, rotation and scale from a "Trans" XML child
 * onto a Transform as local values.
 */
using UnityEngine;
using System.Security;

public static class SerializeHelper
{
	public static bool ReadVector3(string str, ref Vector3 p)
	{
		if (str.Length == 0) {
						return false;
				}

		string[] arr = str.Split (new char[]{','});
		if (arr.Length != 3) {
			return false;
		}
		
		// float.Parse throws on a malformed part, unlike the empty and wrong-count cases, which
		// return false and leave p unchanged.
		p.x = float.Parse (arr [0]);
		p.y = float.Parse (arr [1]);
		p.z = float.Parse (arr [2]);
		return true;
	}

	public static void ReadTransform(SecurityElement node, Transform trans)
	{
        if (null == node || null == node.Children)
        {
            return;
        }

		foreach (SecurityElement child in node.Children) 
		{
            if (child.Tag == "Trans")
            {
                ReadTransformEx(child, trans);
                // Only the first "Trans" child is applied.
                break;
            }
		}			
	}

    public static void ReadTransformEx(SecurityElement node, Transform trans)
    {
        // Defaults survive any attribute that ReadVector3 rejects: zero position and rotation, and
        // unit scale. R holds Euler angles in degrees.
        Vector3 p = Vector3.zero;
        ReadVector3(XmlReadHandle.GetAttribute(node, "P"), ref p);
        Vector3 r = Vector3.zero;
        ReadVector3(XmlReadHandle.GetAttribute(node, "R"), ref r);
        Vector3 s = Vector3.one;
        ReadVector3(XmlReadHandle.GetAttribute(node, "S"), ref s);
        trans.localPosition = p;
        trans.localScale = s;
        trans.localRotation = Quaternion.Euler(r);
    }

}
