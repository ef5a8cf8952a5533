// Stand-in for NGUI's UIEventListener and UIEventTrigger: they turn UICamera's messages into delegates.
using System.Collections.Generic;
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);
	public delegate void ObjectDelegate(GameObject go, GameObject obj);

	/// <summary>
	/// NGUI's UIEventListener has more delegates, such as hover, select, drop and key; this stub
	/// has only these five.
	/// </summary>
	public VoidDelegate onClick;
	public BoolDelegate onPress;
	public VectorDelegate onDrag;
	public ObjectDelegate onDragOver;
	public ObjectDelegate onDragOut;

	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }
	void OnDragOver(GameObject dragged) { if (onDragOver != null) onDragOver(gameObject, dragged); }
	void OnDragOut(GameObject dragged) { if (onDragOut != null) onDragOut(gameObject, dragged); }

	// The object's listener, added when it has none.
	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		if (listener == null) listener = go.AddComponent<UIEventListener>();
		return listener;
	}
}

public class UIEventTrigger : MonoBehaviour
{
	// The trigger whose delegates are running.
	public static UIEventTrigger current;

	/// <summary>
	/// NGUI's UIEventTrigger also has hover, select and double-click lists, which this stub lacks.
	/// </summary>
	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();
	public List<EventDelegate> onClick = new List<EventDelegate>();
	public List<EventDelegate> onDrag = new List<EventDelegate>();
	public List<EventDelegate> onDragOver = new List<EventDelegate>();
	public List<EventDelegate> onDragOut = new List<EventDelegate>();

	void OnPress(bool isPressed) { Run(isPressed ? onPress : onRelease); }
	void OnClick() { Run(onClick); }
	void OnDrag(Vector2 delta) { Run(onDrag); }
	void OnDragOver(GameObject dragged) { Run(onDragOver); }
	void OnDragOut(GameObject dragged) { Run(onDragOut); }

	void Run(List<EventDelegate> list)
	{
		if (current != null) return;
		current = this;
		try { EventDelegate.Execute(list); }
		finally { current = null; }
	}
}
