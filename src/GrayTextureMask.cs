/*
 * Swaps the UITexture's material, not its shader, between normal and gray, and logs an error on
 * each call made without a UITexture.
 */
using UnityEngine;

public class GrayTextureMask : MonoBehaviourX {

	public Material normal;
	public Material gray;
	private UITexture texture;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	
	public void setGray() {
		texture = GetComponent<UITexture>();
		if(texture != null){
			texture.material = gray;
		}else {
			Debug.LogError("UITexture不存在");
		}
	}


	public void setNormal() {
		texture = GetComponent<UITexture>();
		if(texture != null){
			texture.material = normal;
		}else {
			Debug.LogError("UITexture不存在");
		}
	}
}
