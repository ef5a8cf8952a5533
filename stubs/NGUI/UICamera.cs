// Stand-in for NGUI's UICamera: turns touches and mouse clicks over UI colliders into OnPress/OnClick/OnDrag/OnDragOver/OnDragOut messages.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 delta;
		public Vector2 totalDelta;
		public GameObject pressed;
		public GameObject current;
	}

	public static BetterList<UICamera> list = new BetterList<UICamera>();
	public static Camera currentCamera;
	public static MouseOrTouch currentTouch;
	public static GameObject hoveredObject;

	// How far (pixels) a touch may travel between press and release and still count as a click.
	public float clickThreshold = 40f;

	Camera mCam;
	Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();

	public Camera cachedCamera { get { if (mCam == null) mCam = GetComponent<Camera>(); return mCam; } }

	void OnEnable() { list.Add(this); }
	void OnDisable() { list.Remove(this); }

	// True when a UI collider on a layer the camera draws lies under the screen point: the one of
	// highest widget depth (then the nearest). Sets hoveredObject and currentCamera.
	public static bool Raycast(Vector3 inPos)
	{
		for (int i = 0; i < list.size; ++i)
		{
			UICamera uc = list[i];
			Camera cam = uc != null ? uc.cachedCamera : null;
			if (cam == null || !cam.enabled || !uc.gameObject.activeInHierarchy) continue;
			bool found = false;
			int bestDepth = 0;
			RaycastHit best = new RaycastHit();
			foreach (RaycastHit hit in Physics.RaycastAll(cam.ScreenPointToRay(inPos)))
			{
				Collider col = hit.collider;
				if (col == null || !col.enabled) continue;
				GameObject go = col.gameObject;
				if (!go.activeInHierarchy || (cam.cullingMask & (1 << go.layer)) == 0) continue;
				int depth = RaycastDepth(go);
				if (!found || depth > bestDepth || (depth == bestDepth && hit.distance < best.distance))
				{
					found = true;
					bestDepth = depth;
					best = hit;
				}
			}
			if (found)
			{
				hoveredObject = best.collider.gameObject;
				currentCamera = cam;
				return true;
			}
		}
		hoveredObject = null;
		return false;
	}

	// The object's widget depth, or the highest below it.
	static int RaycastDepth(GameObject go)
	{
		UIWidget w = go.GetComponent<UIWidget>();
		if (w != null) return w.depth;
		int depth = 0;
		bool any = false;
		foreach (UIWidget c in go.GetComponentsInChildren<UIWidget>())
		{
			if (!any || c.depth > depth) depth = c.depth;
			any = true;
		}
		return depth;
	}

	// The first enabled UI camera reads the input each frame.
	void Update()
	{
		if (list.size == 0 || list[0] != this) return;
		if (Input.touchCount > 0)
		{
			for (int i = 0; i < Input.touchCount; ++i)
			{
				Touch t = Input.GetTouch(i);
				ProcessTouch(t.fingerId, t.position, t.phase == TouchPhase.Began,
					t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
			}
		}
		else
		{
			bool down = Input.GetMouseButtonDown(0), up = Input.GetMouseButtonUp(0);
			if (down || up || Input.GetMouseButton(0)) ProcessTouch(-1, Input.mousePosition, down, up);
		}
	}

	void ProcessTouch(int id, Vector2 pos, bool pressed, bool released)
	{
		MouseOrTouch touch;
		if (!mTouches.TryGetValue(id, out touch))
		{
			touch = new MouseOrTouch();
			touch.pos = pos;
			mTouches[id] = touch;
		}
		touch.delta = pressed ? Vector2.zero : pos - touch.pos;
		touch.pos = pos;
		GameObject over = Raycast(pos) ? hoveredObject : null;
		currentTouch = touch;
		if (pressed)
		{
			touch.pressed = touch.current = over;
			touch.totalDelta = Vector2.zero;
			Notify(over, "OnPress", true);
		}
		else if (touch.pressed != null && touch.delta != Vector2.zero)
		{
			touch.totalDelta += touch.delta;
			Notify(touch.pressed, "OnDrag", touch.delta);
			if (over != touch.current)
			{
				Notify(touch.current, "OnDragOut", touch.pressed);
				Notify(over, "OnDragOver", touch.pressed);
				touch.current = over;
			}
		}
		if (released)
		{
			GameObject go = touch.pressed;
			Notify(go, "OnPress", false);
			if (go != null && over == go && touch.totalDelta.magnitude < clickThreshold) Notify(go, "OnClick", null);
			mTouches.Remove(id);
		}
		currentTouch = null;
	}

	static void Notify(GameObject go, string funcName, object arg)
	{
		if (go != null && go.activeInHierarchy) go.SendMessage(funcName, arg, SendMessageOptions.DontRequireReceiver);
	}

	// host side: send one message to an object as a touch on it would, with current* set
	// (currentCamera is the camera that draws the object's layer).
	static void HostSend(GameObject go, string funcName, object arg)
	{
		if (go == null) return;
		Camera cam = NGUITools.FindCameraForLayer(go.layer);
		if (cam != null) currentCamera = cam;
		MouseOrTouch touch = new MouseOrTouch();
		touch.pressed = touch.current = go;
		currentTouch = touch;
		Notify(go, funcName, arg);
		currentTouch = null;
	}

	// host side: a press and release on the object, then a click.
	public static void Click(GameObject go) { Press(go, true); Press(go, false); HostSend(go, "OnClick", null); }
	// host side: a press (true) or release (false) on the object.
	public static void Press(GameObject go, bool pressed) { HostSend(go, "OnPress", pressed); }
}
