/*
 * Shows a floating number over an actor, styled by a numeric type code. A static table maps each
 * code to a style (clip, colors, prefix, alignment, overflow). initBlood finds the actor, fixes a
 * world point above it at its hp bar height, styles the label from the table, places it once and
 * plays the clip. After that, Update re-projects that fixed point every frame, so the number
 * follows camera movement but not the actor. Finished hides the object when called.
 */
using UnityEngine;
using System.Collections.Generic;

/*
 * BloodUp用来显示头顶部的数字动画，比如+12之类的数字
 */

public class BloodUp : MonoBehaviour {
	
	/// <summary>
	/// Codes passed to initBlood as its type argument; each is a key of Anim_Type, and a code
	/// missing from the table throws at the lookup there.
	/// </summary>
	private const int BloodUpType_Hurt_Hero = 101;
	private const int BloodUpType_Hurt_Opponent = 102;
	private const int BloodUpType_Crit_Hurt_Hero = 103;
	private const int BloodUpType_Crit_Hurt_Opponent = 104;
	private const int BloodUpType_Shield_Hero = 201;
	private const int BloodUpType_Shield_Opponent = 202;
	private const int BloodUpType_Crit_Shield_Hero = 203;
	private const int BloodUpType_Crit_Shield_Opponent = 204;
	private const int BloodUpType_Recovery_MP = 301;
	private const int BloodUpType_Recovery_HP = 302;
	private const int BloodUpType_Recovery_Shield = 303;
	private const int BloodUpType_Miss = 401;
	private const int BloodUpType_Reduce_MP = 501; // 减怒
	private const int BloodUpType_Hurt_Reduced = 502; //伤害被抵消
	private const int BloodUpType_Gain_Gold = 601;
	
	/// <summary>
	/// Clip names handed to animation.Play; several codes share one clip and differ only in colors
	/// and prefix.
	/// </summary>
	private const string Anim_Hurt 						= "BloodUp_Hurt";
	private const string Anim_Hurt_Crital 				= "BloodUp_Hurt_Crital";
	private const string Anim_Miss 						= "BloodUp_Miss";
	private const string Anim_Recovery	 				= "BloodUp_Recovery";
	private const string Anim_Gain_Gold	 				= "BloodUp_Gain_Gold";

	public UILabel label;
	
	private Vector3 originalPosition;
	/// <summary>
	/// Ratio of screen width to a 1280-pixel reference; initBlood sets it, and it scales the
	/// vertical lift in worldToUI.
	/// </summary>
	private float screenScale = 1.0f;
	private Camera uicamera;

	/// <summary>
	/// Shared by every instance and filled once by the static constructor; Add would throw on a
	/// repeated code, and each code is added exactly once.
	/// </summary>
	private static Dictionary<int,BloodUpStyle> Anim_Type = new Dictionary<int, BloodUpStyle>();
	
	/*
	 * 静态构造函数，在加载BloadUp类的时候调用
	 */
	static BloodUp()
	{
		// Hurt and shield entries use the overload with three colors and true. Each hero/opponent
		// pair shares colors, and crit entries differ from plain ones only by clip.
		Color colorHero = new Color(1.0f, 0.8039216f, 0.7647059f, 1);// #ffcdc3
		Color colorFadeHero = new Color(1.0f, 0.06666667f, 0.06666667f, 1);// #ff1111
		Anim_Type.Add( BloodUpType_Hurt_Hero, 			new BloodUpStyle( Anim_Hurt, Color.white, colorHero, colorFadeHero, "-", true, NGUIText.Alignment.Center, UILabel.Overflow.ResizeFreely) ); 
		Anim_Type.Add( BloodUpType_Crit_Hurt_Hero, 		new BloodUpStyle( Anim_Hurt_Crital, Color.white, colorHero, colorFadeHero, "-", true, NGUIText.Alignment.Center, UILabel.Overflow.ResizeFreely) ); 
		Color colorOpponent = new Color(0.9607843f, 0.10980392f, 0f, 1);// BloodUpType_Hurt_Opponent#f51c00
		Color colorFadeOpponent = new Color(0.9411765f, 0.7254902f, 0f, 1);
		Anim_Type.Add( BloodUpType_Hurt_Opponent, 		new BloodUpStyle( Anim_Hurt, Color.white, colorOpponent, colorFadeOpponent, "-", true, NGUIText.Alignment.Center, UILabel.Overflow.ResizeFreely) ); 
		Anim_Type.Add( BloodUpType_Crit_Hurt_Opponent, 	new BloodUpStyle( Anim_Hurt_Crital, Color.white, colorOpponent, colorFadeOpponent, "-", true, NGUIText.Alignment.Center, UILabel.Overflow.ResizeFreely) ); 
		Color colorShield = Color.white;
		Color colorFadeShield = Color.yellow;
		Anim_Type.Add( BloodUpType_Shield_Hero, 		new BloodUpStyle( Anim_Hurt, Color.white, colorShield, colorFadeShield, "-", true, NGUIText.Alignment.Center, UILabel.Overflow.ResizeFreely ) ); 
		Anim_Type.Add( BloodUpType_Crit_Shield_Hero, 	new BloodUpStyle(Anim_Hurt_Crital, Color.white, colorShield, colorFadeShield, "-", true, NGUIText.Alignment.Center, UILabel.Overflow.ResizeFreely) ); 
		Color colorShieldOpponent = new Color(1.0f,  0.6431373f, 0f, 1);// #ffa400
		Color colorFadeShieldOpponent = new Color(1.0f, 0.91764706f, 0f, 1);// #ffea00
		Anim_Type.Add( BloodUpType_Shield_Opponent, 	new BloodUpStyle( Anim_Hurt, Color.white, colorShieldOpponent, colorFadeShieldOpponent, "-", true, NGUIText.Alignment.Center, UILabel.Overflow.ResizeFreely) ); 
		Anim_Type.Add( BloodUpType_Crit_Shield_Opponent,  new BloodUpStyle( Anim_Hurt_Crital, Color.white, colorShieldOpponent, colorFadeShieldOpponent, "-", true, NGUIText.Alignment.Center, UILabel.Overflow.ResizeFreely) ); 
		// The remaining entries pass one color and false; only the gold entry is left-aligned with
		// ShrinkContent, which initBlood pairs with a fixed width.
		Anim_Type.Add( BloodUpType_Miss, 				new BloodUpStyle( Anim_Miss , Color.cyan, string.Empty, false, NGUIText.Alignment.Center, UILabel.Overflow.ResizeFreely) ); 
		Anim_Type.Add( BloodUpType_Recovery_MP, 		new BloodUpStyle( Anim_Recovery , new Color( 0.608f, 0.03f, 0.902f ), "+", false, NGUIText.Alignment.Center, UILabel.Overflow.ResizeFreely) ); 
		Anim_Type.Add( BloodUpType_Recovery_HP, 		new BloodUpStyle( Anim_Recovery , Color.green, "+", false, NGUIText.Alignment.Center, UILabel.Overflow.ResizeFreely) ); 
		Anim_Type.Add( BloodUpType_Recovery_Shield, 	new BloodUpStyle( Anim_Recovery , Color.yellow, "+", false, NGUIText.Alignment.Center, UILabel.Overflow.ResizeFreely) ); 
		Anim_Type.Add( BloodUpType_Reduce_MP, 			new BloodUpStyle( Anim_Hurt , new Color( 0.608f, 0.03f, 0.902f ), "-", false, NGUIText.Alignment.Center, UILabel.Overflow.ResizeFreely) ); 
		Anim_Type.Add( BloodUpType_Hurt_Reduced, 		new BloodUpStyle( Anim_Hurt , Color.cyan, string.Empty, false, NGUIText.Alignment.Center, UILabel.Overflow.ResizeFreely) ); 
		Anim_Type.Add( BloodUpType_Gain_Gold,			new BloodUpStyle( Anim_Gain_Gold , new Color(0f, 150f/255.0f, 1f), "+", false, NGUIText.Alignment.Left, UILabel.Overflow.ShrinkContent) ); 
	}
	
	/// <summary>
	/// 传进来actorObj的世界坐标，和传出一个血包UI相对于actorObj的世界坐标
	/// </summary>
	/// <returns>
	/// The ui.
	/// </returns>
	/// <param name='pos'>
	/// Position.
	/// </param>
	private Vector3 worldToUI(Vector3 pos){
		// Goes from world to main-camera screen space, lifts by 30 scaled pixels (45 at 1920
		// wide), then maps into the UI camera's world space with z flattened; it returns zero if
		// either camera is missing.
		Camera MainCam = Camera.main;
		if( null!=MainCam && null!=uicamera ){
			Vector3 maincamPos = MainCam.WorldToScreenPoint( pos );
			maincamPos.y += 30 * screenScale;
			Vector3 uipos = uicamera.ScreenToWorldPoint( maincamPos );
			uipos.z = 0;
			return uipos;
		}
		return Vector3.zero;
	}
	
	/// <summary>
	/// 小范围(±5%)随机修正数值
	/// </summary>
	/// <returns>
	/// The modify value.
	/// </returns>
	/// <param name='s'>
	/// S.
	/// </param>
	private static string randomModifyValue( string s ){
		// int.Parse throws on non-numeric text. Values of 10 or less, negatives included, come
		// back unchanged. Larger ones are scaled by a factor in 0.95..1.05 and rounded, so 200
		// becomes 190..210, and the result is at least 1.
		int n = int.Parse( s );
		if( n <= 10 ) {
			return s;
		}
		float f = UnityEngine.Random.Range(0.95f, 1.05f);
		int round = (int)Mathf.Round (n*f);
		return Mathf.Max(1, round).ToString();
	}		
	
	/// <summary>
	/// 目前来说，BloodUp类无法复用，基本上每传进一组数据就要重新挂载一个新BloodUp实例，真Tm费资源
	/// </summary>
	/// <param name='_id'>
	/// Actor id.
	/// </param>
	/// <param name='type'>
	/// Type.
	/// </param>
	/// <param name='text'>
	/// Text.
	/// </param>
	public bool initBlood ( int _id, int type, string text ){
		// Returns false and changes nothing when the actor id is unknown; otherwise it reads the
		// actor's ActorAttr for the hp bar height.
		GameObject _obj = ActorManager.Ins.GetActor (_id);
		if( null==_obj){
			return false;
		}
		ActorAttr attr = _obj.GetComponent<ActorAttr> ();
		uicamera =  NGUITools.FindCameraForLayer((int)LAYER_ID.UI);
		Vector3 orgPos = _obj.transform.position;
		this.originalPosition = new Vector3( orgPos.x, orgPos.y + attr.hpBarHeight, orgPos.z );
		
		// Throws KeyNotFoundException for a type code not in Anim_Type.
		BloodUpStyle shitStyle = Anim_Type[type];
		label.color = shitStyle.color;
		label.applyGradient = true;
		label.gradientTop = shitStyle.colorFadeTop;
		label.gradientBottom = shitStyle.colorFadeBottom;
		// The prefix is prepended after any random adjustment, so "150" with a "-" style may show
		// "-147".
		label.text = shitStyle.prefix + ( shitStyle.randomValue ? randomModifyValue( text ) :  text );
		label.alignment = shitStyle.alignment;
		label.overflowMethod = shitStyle.overflow;
		if( type == BloodUpType_Gain_Gold ){
			label.width = 100;
		}
		//针对不同分辨率进行适配
		screenScale = Screen.width / 1280.0f;
		
		// Positions the label now so the first frame of the clip is not drawn at the prefab's own
		// position.
		Update();
		
		animation.Play(  shitStyle.anim );
		
		return true;
	}
	
	/// <summary>
	/// Deactivates instead of destroying, so the instance stays in the scene.
	/// </summary>
	public void Finished(){
		this.gameObject.SetActive(false);
	}
	
	void Update(){
		this.transform.position = worldToUI( this.originalPosition );
	}
}
