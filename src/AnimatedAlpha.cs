/*
 * Copies the alpha field onto a UIWidget and/or UIPanel on the same object every LateUpdate, so an
 * animation can drive their transparency through this one field.
 */
using UnityEngine;

/// <summary>
/// Simple script that helps animate alpha of the UI element.
/// </summary>

[ExecuteInEditMode]
public class AnimatedAlpha : MonoBehaviour
{
	private UIWidget mWidget;

	private UIPanel mPanel;

	[Range(0f, 1f)]
	public float alpha = 1f;

	private void OnEnable()
	{
		mWidget = GetComponent<UIWidget>();
		mPanel = GetComponent<UIPanel>();
		LateUpdate();
	}

	private void LateUpdate()
	{
		if (mWidget != null)
		{
			mWidget.alpha = alpha;
		}
		if (mPanel != null)
		{
			mPanel.alpha = alpha;
		}
	}
}
