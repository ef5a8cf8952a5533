/*
 * Switches the UITexture on this object between the normal and gray shaders, looking the component
 * up on each call and logging if it is absent.
 */
using UnityEngine;

public class EquipTexture : MonoBehaviourX {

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
