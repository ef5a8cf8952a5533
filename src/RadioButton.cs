/*
 * Makes sibling buttons with the same groupId under one parent behave as a radio group: checking
 * one shows its pressed layer and puts all the others back to normal. Buttons under a different
 * parent never affect each other, even when their groupId matches.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// 不同组别的RadioButton 互不影响
/// 同组的只有一个被选中
/// </summary>
public class RadioButton : MultiLayerButton
{
    #region 成员变量
    [SerializeField]
    public int groupId = 0;
    [SerializeField]
    public bool check = false;
    #endregion

    /// <summary>
    /// base.Start first shows the normal layer, so a button marked check in the inspector is
    /// checked again here; with several marked, the last to start wins.
    /// </summary>
    public override void Start()
    {
        base.Start();
        if (check)
        {
            Check();
        }
    }
    #region 方法
    #endregion

    #region 函数
    #region Unity基本函数
    #endregion

    /// <summary>
    /// The list includes this button itself, and it is empty for an object without a parent.
    /// </summary>
    private List<RadioButton> FindRadioButtons()
    {
        List<RadioButton> radios = new List<RadioButton>();
        if (null == transform.parent)
        {
            return radios;
        }
        GameObject go = transform.parent.gameObject;
        if (null == go)
        {
            return radios;
        }
        int iNum = go.transform.childCount;
        for (int i = 0; i < iNum; i++)
        {
            GameObject goChild = go.transform.GetChild(i).gameObject;
            if (null == goChild)
            {
                continue;
            }
            RadioButton radio = goChild.GetComponent<RadioButton>();
            if (radio != null && radio.groupId == groupId)
            {
                radios.Add(radio);
            }
        }

        return radios;
    }

    public void Check()
    {
        // This button is unchecked along with the rest and then set again, so the group ends with
        // exactly this one checked.
        List<RadioButton> radios = FindRadioButtons();
        foreach (RadioButton radio in radios)
        {
            radio._Uncheck();
        }
        HideAllState();
        NGUITools.SetActive(pressLayer, true);
        check = true;
    }

    private void _Uncheck()
    {
        HideAllState();
        NGUITools.SetActive(normalLayer, true);
        check = false;
    }


    /// <summary>
    /// Release repeats the same steps, so the pressed layer stays shown after the finger lifts
    /// instead of returning to normal.
    /// </summary>
    public override void OnPress()
    {
        List<RadioButton> radios = FindRadioButtons();
        foreach (RadioButton radio in radios)
        {
            radio._Uncheck();
        }
        Check();
    }

    public override void OnRelease()
    {
        List<RadioButton> radios = FindRadioButtons();
        foreach (RadioButton radio in radios)
        {
            radio._Uncheck();
        }
        Check();
    }

    #endregion
}
