// Stand-in for NGUI's tweeners: UITweener runs from -> to over duration, then TweenPosition, TweenScale, TweenAlpha apply it.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Each tween runs once, forward, and then disables itself. NGUI's UITweener also has Loop and
/// PingPong styles and a reverse direction, which this stub lacks.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	// The tweener whose onFinished list is running.
	public static UITweener current;

	public AnimationCurve animationCurve;
	public bool ignoreTimeScale = true;
	public float delay = 0f;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mStarted;
	float mDelayLeft;
	float mFactor;

	void Update()
	{
		float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
		if (!mStarted) { mStarted = true; mDelayLeft = delay; }
		if (mDelayLeft > 0f)
		{
			mDelayLeft -= delta;
			if (mDelayLeft > 0f) return;
			delta = -mDelayLeft;
			mDelayLeft = 0f;
		}
		mFactor = Mathf.Min(mFactor + (duration > 0f ? delta / duration : 1f), 1f);
		if (mFactor >= 1f)
		{
			Sample(mFactor, true);
			enabled = false;
			UITweener before = current;
			current = this;
			EventDelegate.Execute(onFinished);
			current = before;
		}
		else Sample(mFactor, false);
	}

	// Puts the target back at the start; the next run begins with the delay again.
	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = 0f;
		Sample(mFactor, false);
	}

	public void PlayForward() { enabled = true; }

	void Sample(float factor, bool isFinished)
	{
		OnUpdate(animationCurve != null ? animationCurve.Evaluate(factor) : factor, isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}

public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;
	public bool worldSpace = false;

	public Vector3 value
	{
		get { return worldSpace ? transform.position : transform.localPosition; }
		set { if (worldSpace) transform.position = value; else transform.localPosition = value; }
	}

	protected override void OnUpdate(float f, bool isFinished) { value = from * (1f - f) + to * f; }
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

	protected override void OnUpdate(float f, bool isFinished) { value = from * (1f - f) + to * f; }
}

// Fades the widget or panel on its object, or else every widget below it.
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public float value
	{
		get
		{
			UIWidget w = GetComponent<UIWidget>();
			if (w != null) return w.alpha;
			UIPanel p = GetComponent<UIPanel>();
			if (p != null) return p.alpha;
			w = GetComponentInChildren<UIWidget>();
			return w != null ? w.alpha : 1f;
		}
		set
		{
			UIWidget w = GetComponent<UIWidget>();
			UIPanel p = GetComponent<UIPanel>();
			if (w != null) w.alpha = value;
			if (p != null) p.alpha = value;
			if (w == null && p == null)
				foreach (UIWidget child in GetComponentsInChildren<UIWidget>()) child.alpha = value;
		}
	}

	protected override void OnUpdate(float f, bool isFinished) { value = from + (to - from) * f; }
}
