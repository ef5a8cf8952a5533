/*
 * Shows exactly one of three child layers (normal, pressed, disabled) to picture the button's
 * state. Start wires UIEventTrigger press and release to the virtual OnPress and OnRelease, so
 * subclasses can change the response. Each state change first hides all three layers, then shows
 * one.
 */
using UnityEngine;

[RequireComponent(typeof (BoxCollider))]
[RequireComponent(typeof (UIButton))]
/// <summary>
/// 该类已经实现按钮点击 禁用效果（比如变灰）
/// </summary>
public class MultiLayerButton : MonoBehaviour
{
    #region 成员变量
    [SerializeField]
    public GameObject normalLayer = null; //正常状态 ，可点击状态效果
    [SerializeField]
    public GameObject pressLayer = null; //按下状态
    [SerializeField]
    public GameObject disableLayer = null; //禁用状态
    #endregion
    #region 方法
    #endregion
    #region 函数
    #region Unity基本函数
    // Use this for initialization
    public virtual void Start()
    {
        UIButton Ubutton = gameObject.GetComponent<UIButton>();
        // Returns before wiring any events if no UIButton is found, which leaves every layer as
        // authored.
        if (Ubutton == null)
        {
            return;
        }
        
        UIEventTrigger evt = gameObject.GetComponent<UIEventTrigger>();
        if (evt == null)
        {
            evt = gameObject.AddComponent<UIEventTrigger>();
        }

        EventDelegate delegate1 = new EventDelegate(() =>
        {
            OnPress();
        });
        EventDelegate delegate2 = new EventDelegate(() =>
        {
            OnRelease();
        });
        evt.onPress.Add(delegate1);
        evt.onRelease.Add(delegate2);

        // Resets the visuals so only the normal layer shows at startup.
        HideAllState();
        NGUITools.SetActive(normalLayer, true);
    }
    #endregion

    public void HideAllState()
    {
        NGUITools.SetActive(normalLayer, false);
        NGUITools.SetActive(pressLayer, false);
        NGUITools.SetActive(disableLayer, false);
    }


    public virtual void OnRelease()
    {
        HideAllState();
        NGUITools.SetActive(normalLayer, true);
    }

    public virtual void OnPress()
    {
        HideAllState();
        NGUITools.SetActive(pressLayer, true);
    }

	/// <summary>
	/// Only swaps layers; the collider and press events stay active, so a later press shows the
	/// pressed layer again.
	/// </summary>
	public virtual void SetDisableState()
	{
        HideAllState();
        NGUITools.SetActive(disableLayer, true);
	}

    #endregion
}
