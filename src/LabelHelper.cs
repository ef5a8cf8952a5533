/*
 * Measures how large NGUI would print a string, using one hidden label created lazily on this
 * component. The constructor sets the static instance, so an instance must exist before
 * GetTextPrintedSize is called.
 */
using UnityEngine;

public class LabelHelper : MonoBehaviour 
{
	static public LabelHelper instance = null;
	public static LabelHelper Ins
	{
		get{ return instance; }
	}
	private LabelHelper()
	{
		instance = this;
	}
	
	private UILabel label;
	
	
	public static Vector2 GetTextPrintedSize( string text, int width = 9999, int height = 9999, int fontSize = 0 )
	{
		// width and height take effect only on the first call, when the label is made; later calls
		// reuse it.
		if( instance.label == null ){
			instance.Init( width, height );
		}

		if( instance.label == null ){
			Debug.LogError( "GetTextPrintedSize Label is nil " );
			return Vector2.zero;
		}
		// A fontSize of 0 keeps the current size, which is 24 or whatever an earlier call set, so
		// sizes carry over between calls.
		if( fontSize != 0 )
			instance.label.fontSize = fontSize;
		instance.label.text = text;

		return instance.label.printedSize;
	}
	
	void Init( int width = 9999, int height = 9999 )
	{
		label = gameObject.AddComponent<UILabel>();
		label.width = width;
		label.height = height;
		label.fontSize = 24;
		// The very low depth keeps the measuring label behind other widgets.
		label.depth = -9999;
		label.overflowMethod = UILabel.Overflow.ClampContent;
		label.trueTypeFont = Singleton<UIRes>.Ins.defaultFont;
	}
	
	// Use this for initialization
	void Start () 
	{
	
	}

} // class LabelHelper
