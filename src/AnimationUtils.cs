/*
 * Null-tolerant wrappers for Animator, Animation and NGUI tween components; each returns false or
 * 0 when the object or component is missing.
 */
using UnityEngine;
public class AnimationUtils
{
	
	public static bool Play(GameObject go, string stateName, float normalized = 0f)
	{
		if (go == null)
		{
			return false;
		}
		Animator animator = go.GetComponent<Animator>();
		if (animator == null)
		{
			return false;
		}
		// Layer -1 plays the first state found with this name, starting at the normalized time,
		// where 0 is the start.
		animator.Play(stateName, -1, normalized);
		return true;
	}
	/// <summary>
	/// 获取Tween动画时长
	/// </summary>
	public static float GetTweenerLen(GameObject go)
	{
		if (go == null)
		{
			return 0f;
		}
		// Returns the longest duration among the tweeners on go and its active children, with
		// delays not added; for example, 0.2, 0.5 and 0.3 s give 0.5.
		UITweener[] tweeners = go.GetComponentsInChildren<UITweener>();
		if (tweeners.Length == 0)
		{
			return 0f;
		}
		UITweener max = null;
		for (int i = 0; i < tweeners.Length; i++)
		{
			if (max == null)
			{
				max = tweeners[i];
			}
			else if (max.duration < tweeners[i].duration)
			{
				max = tweeners[i];
			}
		}
		return max.duration;
	}
	public static bool PlayAnimation(GameObject go, string animation)
	{
		if (go == null)
		{
			return false;
		}
		Animation animate = go.GetComponent<Animation>();
		if (animate == null)
		{
			return false;
		}
		// StopAll stops every other clip first; the return value is Animation.Play's, which is
		// false when the clip cannot play.
		return animate.Play(animation, PlayMode.StopAll);
	}
	/// <summary>
	/// 播放当前Animator动画的时长
	/// </summary>
	public static float GetCurrentAnimatorLength(GameObject go)
	{
		if (go == null)
		{
			return 0f;
		}
		Animator animator = go.GetComponent<Animator>();
		if (animator != null)
		{
			// Only the state now playing on layer 0 is measured.
			return animator.GetCurrentAnimatorStateInfo(0).length;
		}
		return 0f;
	}
	/// <summary>
	/// 获取某个动画的时长
	/// </summary>
	public static float GetAnimationLength(GameObject go, string animation)
	{
		if (go == null)
		{
			return 0f;
		}
		Animation animate = go.GetComponent<Animation>();
		if (animate == null)
		{
			return 0f;
		}
		// An unknown clip name gives a null state, which is reported as 0.
		AnimationState state = animate[animation];
		if (state == null)
		{
			return 0f;
		}
		return state.length;
	}
	public static bool SetAnimatorActive(GameObject go, bool value)
	{
		if (go == null)
		{
			return false;
		}
		Animator animator = go.GetComponent<Animator>();
		if (animator == null)
		{
			return false;
		}
		animator.enabled = value;
		return true;
	}
}
