/*
 * Indexes a GameObject and all its descendants by name so attach points can be fetched by name
 * later. Load recurses depth-first, and when names repeat, the node visited last wins. Get returns
 * null for an unknown name.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttachPointSet
{
	private Dictionary<string, GameObject> attachPoints = new Dictionary<string, GameObject>();

	public void Load(GameObject node)
	{
		string name = node.name;
		attachPoints[name] = node;

		int num = node.transform.childCount;
		for(int i=0;i<num;i++)
		{
			GameObject child = node.transform.GetChild(i).gameObject;
			Load(child);
		}
	}

	// 获取一个节点
	public GameObject Get(string name)
	{
		GameObject go = null;
		if (attachPoints.TryGetValue (name, out go))
			return go;

		return null;
	}
}
