// Stand-in for NGUI's NGUITools: adding children and widgets, finding a layer's camera, activation helpers.
using UnityEngine;

public static class NGUITools
{
	// An instance of the prefab under the parent, on the parent's layer, at the parent's origin.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go == null) return null;
		go.name = prefab.name;
		if (parent != null) Attach(go, parent);
		return go;
	}

	// Puts the object under the parent, on the parent's layer, at the parent's origin.
	static void Attach(GameObject go, GameObject parent)
	{
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
	}

	// A new child holding a widget of type T, drawn above every widget already under the parent.
	public static T AddWidget<T>(GameObject go) where T : UIWidget
	{
		int depth = CalculateNextDepth(go);
		GameObject child = new GameObject(typeof(T).Name);
		Attach(child, go);
		T widget = child.AddComponent<T>();
		widget.depth = depth;
		return widget;
	}

	// One more than the highest widget depth on the object and below it (0 when there is none).
	static int CalculateNextDepth(GameObject go)
	{
		int depth = -1;
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true)) depth = Mathf.Max(depth, w.depth);
		return depth + 1;
	}

	// The camera drawing the layer: a UI camera first (even one switched off), then the main one, then any enabled one.
	public static Camera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		for (int i = 0; i < UICamera.list.size; ++i)
		{
			Camera cam = UICamera.list[i] != null ? UICamera.list[i].cachedCamera : null;
			if (cam != null && (cam.cullingMask & mask) != 0) return cam;
		}
		Camera main = Camera.main;
		if (main != null && (main.cullingMask & mask) != 0) return main;
		foreach (Camera cam in Camera.allCameras)
			if (cam != null && (cam.cullingMask & mask) != 0) return cam;
		return null;
	}

	public static void SetActive(GameObject go, bool state)
	{
		if (go != null) go.SetActive(state);
	}

	public static void SetActiveSelf(GameObject go, bool state)
	{
		if (go != null && go.activeSelf != state) go.SetActive(state);
	}

	public static void SetActiveChildren(GameObject go, bool state)
	{
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; ++i) t.GetChild(i).gameObject.SetActive(state);
	}

	// Marks an object changed for the editor to save; there is no editor here, so nothing to do.
	public static void SetDirty(Object obj) { }
}
