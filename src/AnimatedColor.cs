/*
 * Pushes the color field onto the required UIWidget once when enabled and then in every
 * LateUpdate, which runs after animations have written the field.
 */
using UnityEngine;

/// <summary>
/// Simple script that helps animate color of the UI element.
/// </summary>

[RequireComponent(typeof(UIWidget))]
[ExecuteInEditMode]
public class AnimatedColor : MonoBehaviour
{
	private UIWidget mWidget;

	public Color color = Color.white;

	private void OnEnable()
	{
		mWidget = GetComponent<UIWidget>();
		LateUpdate();
	}

	private void LateUpdate()
	{
		mWidget.color = color;
	}
}
