// Stand-in for NGUI's input controls: UIButton, UIToggle, UISlider, UIPopupList run their lists with `current` set.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIWidgetContainer
{
	public static UIButton current;
	public List<EventDelegate> onClick = new List<EventDelegate>();

	void OnClick()
	{
		if (current != null || !enabled) return;
		current = this;
		try { EventDelegate.Execute(onClick); }
		finally { current = null; }
	}
}

/// <summary>
/// NGUI's UIToggle turns off the rest of its group; this stub has no group.
/// </summary>
public class UIToggle : UIWidgetContainer
{
	public static UIToggle current;
	// Shown (alpha 1) while the toggle is on, hidden (alpha 0) while off.
	public UIWidget activeSprite;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] protected bool mIsActive = false;

	public bool value
	{
		get { return mIsActive; }
		set
		{
			if (mIsActive == value) return;
			mIsActive = value;
			if (activeSprite != null) activeSprite.alpha = value ? 1f : 0f;
			UIToggle before = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = before; }
		}
	}

	void OnClick() { if (enabled) value = !value; }
}

// Progress shown by the foreground widget's width: the full width times the value.
public class UISlider : UIWidgetContainer
{
	public static UISlider current;
	public UIWidget foregroundWidget;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] protected float mValue = 1f;
	int mFullWidth = -1;

	/// <summary>
	/// NGUI's slider also follows a drag; here no input is read, so only this setter moves it.
	/// </summary>
	public float value
	{
		get { return mValue; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == mValue) return;
			mValue = v;
			if (foregroundWidget != null)
			{
				if (mFullWidth < 0) mFullWidth = foregroundWidget.width;
				foregroundWidget.width = Mathf.RoundToInt(mFullWidth * v);
			}
			UISlider before = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = before; }
		}
	}
}

public class UIPopupList : UIWidgetContainer
{
	public static UIPopupList current;
	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] protected string mSelectedItem;

	public string value
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value) return;
			mSelectedItem = value;
			UIPopupList before = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = before; }
		}
	}
}
