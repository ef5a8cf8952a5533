// Stand-in for NGUI's sprites, textures and atlas: UIBasicSprite, UISprite, UITexture, UIAtlas keep what is set on them.
using UnityEngine;

public class UIBasicSprite : UIWidget
{
	public enum Type { Simple, Sliced, Tiled, Filled, Advanced }

	[SerializeField] protected Type mType = Type.Simple;

	public Type type { get { return mType; } set { mType = value; } }
}

public class UISprite : UIBasicSprite
{
	[SerializeField] protected string mSpriteName = "";

	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UITexture : UIBasicSprite
{
	[SerializeField] protected Texture mTexture;
	[SerializeField] protected Shader mShader;
	[SerializeField] protected Material mMat;
	[SerializeField] protected Rect mRect = new Rect(0f, 0f, 1f, 1f);

	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
	public Shader shader { get { return mShader; } set { mShader = value; } }
	public Material material { get { return mMat; } set { mMat = value; } }
	public Rect uvRect { get { return mRect; } set { mRect = value; } }

	// Takes the pixel size of the texture's shown part.
	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mTexture != null)
			SetDimensions(Mathf.RoundToInt(mTexture.width * mRect.width), Mathf.RoundToInt(mTexture.height * mRect.height));
	}
}

// The sprite sheet a UISprite draws from; the code only looks it up.
public class UIAtlas : MonoBehaviour { }
