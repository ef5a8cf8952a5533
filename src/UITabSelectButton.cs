using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// UITabSelectButton button with sprite swapping and label color support.
/// </summary>

[AddComponentMenu("NGUI/Interaction/TabSelectButton")]
public class UITabSelectButton : UIWidgetContainer {
	/// <summary>
	/// Current button that sent out the onClick event.
	/// </summary>

	static public UITabSelectButton current;

	/// <summary>
	/// Object whose sprite is swapped when the state changes.
	/// </summary>

	public GameObject tweenTarget;
	
	public GameObject label;

	/// <summary>
	/// 字组件
	/// </summary>
	public UILabel mLabel;
	/// <summary>
	/// 设置字色
	/// </summary>
	public Color pressedColor = Color.black;
	
	public Color disabledColor = Color.black;

	/// <summary>
	/// Whether the button will be visibly different when dragging over it.
	/// </summary>
	
	public bool dragHighlight;
	
	/// <summary>
	/// Sprite to use when the tab item is highlighted.
	/// </summary>

	
	public string pressedSprite;

	/// <summary>
	/// Sprite used when the item is displayed, but cannot be interacted with.
	/// </summary>

	public string disabledSprite;
	
	/// <summary>
	/// Whether the button's transition should result in pixel-perfect sprites.
	/// </summary>

	public bool pixelSnap;
	
	
	[System.NonSerialized] protected bool mInitDone = false;
	
	[System.NonSerialized] protected State mState = State.Normal;
	
	[System.NonSerialized] protected UIWidget mWidget;
	
	[System.NonSerialized] private UISprite mSprite;
	
	[System.NonSerialized] private Color mNormalColor = Color.black;
	
	/// <summary>
	/// 按钮组 相同组 互相排斥
	/// </summary>
	public int group = 0;

	/// <summary>
	/// 是否可以选择后，再次选择取消
	/// </summary>
	public bool canCancel = false;
	/// <summary>
	/// Sprite used for the normal state.
	/// </summary>

	[System.NonSerialized] private string mNormalSprite;
	
	public bool mSelected;
	
	/// <summary>
	/// Event delegates triggered when the button is clicked.
	/// </summary>
	
	public List<EventDelegate> onClick = new List<EventDelegate>();
	
	
	public enum State
	{
		Normal,
		
		Pressed,
		
		Disabled,
	}
	
	
	/// <summary>
	/// Holds every enabled tab. Group exclusion and GetActiveTabSelectButton search only this list.
	/// </summary>
	public static BetterList<UITabSelectButton> list = new BetterList<UITabSelectButton>();
	
	/// <summary>
	/// Whether the button is selected.
	/// </summary>
	
	public bool isSelected {
		
		get {
			return mSelected;
		}
		
		set {
			// Setting true deselects others in the same group, except group 0. Each of those
			// deselects in turn and does not recurse, since it is setting false.
			if (isSelected != value ) {
				if (!mInitDone) OnInit();

				mSelected = value;
				SetState(isSelected ? State.Pressed : State.Normal, false);
				if (group != 0 && isSelected )
				{
					int i = 0;
					int imax = list.size;
					while( i<imax ){
						UITabSelectButton r = list[i];
						if ( r!=this && r.group == group ) r.isSelected = false;
						// Restarts the scan if a callback changes the list size during it.
						if( list.size != imax){
							imax = list.size;
							i = 0;
						}else{
							i++;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Button will be disabled if the toggle value is false, and vice versa.
	/// </summary>

	public bool isEnabled {
		
		get {
			if (!enabled) return false;
			// Counts as enabled only when the component is enabled and has an enabled 3D or 2D
			// collider.
			var col = collider;
			if (col && col.enabled) return true;
			var col2 = GetComponent<Collider2D>();
			return (col2 && col2.enabled);
		}
		
		set {
			if (isEnabled != value ) {
				//先处理自己
				var mCol = collider;
				if(mCol != null )
				{
					mCol.enabled = value;
					SetState(value ? State.Normal : State.Disabled, false);
				}
				else{
					var mCol2 = GetComponent<Collider2D>();
					if(mCol2 != null )
					{
						mCol2.enabled = value;
						SetState(value ? State.Normal : State.Disabled, false);
					}
					else{
						// With no collider the component itself is turned off, which also removes
						// it from the list through OnDisable.
						enabled = value;
					}
				}
			}
		}
	}
        
	public string normalSprite {
		get {
			if (!mInitDone) OnInit();
			return mNormalSprite;
		}
		set {
			// We dont use a property change in this meothod of changing base sprite
			if (mSprite != null && !string.IsNullOrEmpty(mNormalSprite) && mNormalSprite == mSprite.spriteName) {
				mNormalSprite = value;
				SetSprite (value);
				NGUITools.SetDirty (mSprite);
			} else {
				mNormalSprite = value;
				
				if (mState == State.Normal) {
					SetSprite (value);
				}
			}
		}
	}
	
	/// <summary>
	/// Find the sprite and label to work with.
	/// </summary>
	
	protected void OnInit () {
		mInitDone = true;
		
		if (tweenTarget == null)
			tweenTarget = gameObject;
		
		//获取定义好的Widget，原本父级的，现在传入子级
		mWidget = tweenTarget.GetComponent<UIWidget>();
		
		// Sprite swapping needs tweenTarget to carry a UISprite. Without one, SetState does
		// nothing, not even label colors.
		mSprite = mWidget as UISprite;
		
		if (mSprite != null ) mNormalSprite = mSprite.spriteName;

		if( label != null)
		{
			mLabel = label.GetComponent<UILabel>();
			
			if( mLabel != null)
				mNormalColor = mLabel.color;
		}
	}
	
	
	public static UITabSelectButton GetActiveTabSelectButton( int group )
	{
		for (int i = 0; i < list.size; ++i)
		{
			UITabSelectButton toggle = list[i];
			// Returns the group's selected tab, skipping disabled ones.
			if (toggle!=null && toggle.group == group && toggle.isEnabled && toggle.isSelected) return toggle;
		}
		return null;
	}
	
	private void OnDisable () {  list.Remove(this); }

	protected void OnEnable () {

		list.Add(this);
		
		if (isEnabled) {
			if (mInitDone) SetState(isSelected ? State.Pressed : State.Normal, false);
		}
		else SetState(State.Disabled, true);
	}

	protected virtual void OnPress (bool isPressed) {
	}
	
	protected virtual void OnClick () {
		if (isEnabled && UICamera.currentTouch != null) {
			if (!mInitDone) OnInit();
			// When canCancel is true, every click toggles the tab. Otherwise clicking a selected
			// tab leaves it selected.
			if (canCancel || !isSelected)
            {
                isSelected = !isSelected;
            }
		}
		
		// current is set only while onClick runs, and the null check stops nested clicks from
		// firing again.
		if (current == null && isEnabled) {
			current = this;
			EventDelegate.Execute(onClick);
			current = null;
		}
	}
	
	public void SetState(State state, bool immediate)
	{
		if (!mInitDone) OnInit();
		if (mSprite != null) {
			switch (state) {
			case State.Normal:
				{
					SetSprite (mNormalSprite);
					SetLabelColor (mNormalColor);
				}
				break;
			case State.Pressed:
				{
					SetSprite (pressedSprite);
					SetLabelColor (pressedColor);
				}
				break;
			case State.Disabled:
				{
					SetSprite (disabledSprite);
					SetLabelColor (disabledColor);
				}
				break;
			}
		}
	}

	protected void SetSprite(string sp)
	{
		// An empty sprite name keeps the current sprite, so leaving pressedSprite or
		// disabledSprite empty means no visual change.
		if ( mSprite!=null && !string.IsNullOrEmpty(sp) && mSprite.spriteName!=sp) {
			mSprite.spriteName = sp;
			
			if (pixelSnap) 
			{
				mSprite.MakePixelPerfect();
			}
		}
	}

	protected void SetLabelColor(Color col)
	{
		if( mLabel != null)
		{
			mLabel.color = col;
		}
	}
	
	protected void Start () {
		if (mSelected) {
			if (!mInitDone) OnInit();
			SetState(State.Pressed, false);
		}
	}
}
