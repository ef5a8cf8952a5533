/*
 * Sets the target object active or inactive, according to state, each time this object is clicked.
 */
using UnityEngine;

/// <summary>
/// Simple script that can be used to activate or deactivate objects when this object is clicked.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button Activate")]
public class UIButtonActivate : MonoBehaviour
{
    public GameObject target;
    public bool state = true;

    void OnClick()
    {
        if (target != null) NGUITools.SetActive(target, state);
    }
}
