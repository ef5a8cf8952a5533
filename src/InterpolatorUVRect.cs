/*
 * Each frame this clamps factor to 0..1 and writes the linear blend of the from and to rects to
 * the UITexture's uvRect. Context menu items capture the current value as either end or swap the
 * two ends.
 */
using UnityEngine;

/// <summary>
/// Simple script that helps interpolate the UV rect of the attached texture.
/// </summary>

[RequireComponent(typeof(UITexture))]
[ExecuteInEditMode]
public class InterpolatorUVRect : MonoBehaviour
{
	public Rect from;
	public Rect to;
	[Range(0f, 1f)]
	public float factor;

	private bool mCached = false;
	private UITexture mTexture;

	private void Cache()
	{
		// The flag is set before the lookup, so a missing texture is searched for only once.
		mCached = true;
		mTexture = GetComponent<UITexture>();
	}

	public Rect value
	{
		get
		{
			if (!mCached) Cache();
			if (mTexture != null) return mTexture.uvRect;
			return new Rect();
		}
		set
		{
			if (!mCached) Cache();
			if (mTexture != null)
			{
				mTexture.uvRect = value;
			}
		}
	}

	protected virtual void Start() { Update(); }

	/// <summary>
	/// Interpolate and update the UV rect.
	/// </summary>

	void Update()
	{
		float fac = Mathf.Clamp01(factor);
		// Each field blends as from + (to - from) * fac; for example, from.x 0, to.x 1 and factor
		// 0.25 give x 0.25.
		value = new Rect(from.x + (to.x - from.x) * fac, from.y + (to.y - from.y) * fac, from.width + (to.width - from.width) * fac, from.height + (to.height - from.height) * fac);
	}

	[ContextMenu("Set 'From' to current value")]
	public void SetStartToCurrentValue() { from = value; }

	[ContextMenu("Set 'To' to current value")]
	public void SetEndToCurrentValue() { to = value; }

	[ContextMenu("Flip")]
	private void Flip()
	{
		Rect temp = to;
		to = from;
		from = temp;
	}
}
