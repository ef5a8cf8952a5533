// Stand-in for NGUI's UIPanel: the widgets' container, with depth, alpha and a view size.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	[SerializeField] protected int mDepth = 0;
	[SerializeField] protected float mAlpha = 1f;
	// Clip region: centre x, y and size z (width), w (height); a zero size means the panel is not clipped.
	[SerializeField] protected Vector4 mClipRange = Vector4.zero;

	public int depth { get { return mDepth; } set { mDepth = value; } }
	public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

	// The clip region's size, or the whole screen for a panel that does not clip.
	public Vector2 GetViewSize()
	{
		if (mClipRange.z > 0f && mClipRange.w > 0f) return new Vector2(mClipRange.z, mClipRange.w);
		return new Vector2(Screen.width, Screen.height);
	}
}
