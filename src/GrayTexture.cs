/*
 * Switches this object's UITexture between the normal and gray shaders; the component is fetched
 * on every call, and an error is logged when none exists.
 */
using UnityEngine;

public class GrayTexture : MonoBehaviour {

	public Shader normal;
	public Shader gray;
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
			texture.shader = gray;
		}else {
			Debug.LogError("UITexture不存在");
		}
	}


	public void setNormal() {
		texture = GetComponent<UITexture>();
		if(texture != null){
			texture.shader = normal;
		}else {
			Debug.LogError("UITexture不存在");
		}
	}
}
