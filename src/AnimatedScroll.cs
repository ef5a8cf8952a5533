/*
 * Raises the object by a set offset over most of a duration, then snaps it to the target height
 * and fires the FastGame_ShowNextLoot event. Every setter restarts the clock, so the timing begins
 * with whichever property is set last.
 */
using UnityEngine;

public class AnimatedScroll : MonoBehaviour {
	
	public UIWidget widget;
	private float _startTime;
	private float _time;
	private float _yOffset;
	private Vector3 nowPos;
	private float _springOffset;		//弹框高度
	private float tarY;
	private bool _playState;
	
	public float time{
		set{_startTime=Time.time;_time = value;}
	}
	public float yOffset{
		// The start and target heights come from the local position at the moment this is set, so
		// the object must already be in place.
		set{_startTime=Time.time;_yOffset = value;nowPos=transform.localPosition;tarY=nowPos.y+_yOffset;}
	}
	public float springOffset{
		set{_startTime=Time.time;_springOffset=value;}
	}
	public bool playState{
		set{_startTime=Time.time;_playState=value;}
	}
	
	void Start () {
		widget=gameObject.GetComponent<UIWidget>();
	}
	void Update () {
		UpdateScroll();
	}
	
	public void UpdateScroll(){
		if(!_playState) return;

		// The duration is split 0.618 to 0.382, and the rise takes the first part.
		float t1=_time*0.618f;
		float t2=_time*0.382f;
		
		if(_startTime+_time<=Time.time){
			//motion end
			transform.localPosition=new Vector3(nowPos.x,tarY,nowPos.z);
			LuaFunSet.FireEvent("FastGame_ShowNextLoot",null);
			_playState=false;
		}else if(_startTime+t1<=Time.time) {
			//spring
			float deltaT=Time.time-_startTime-t1;
			float lerp=deltaT/t2;
			transform.localPosition=new Vector3(nowPos.x,tarY+_springOffset-_springOffset*lerp,nowPos.z);
		}else{
			//motion group 1
			float deltaT=Time.time-_startTime;
			float lerp=deltaT/t1;
			transform.localPosition=new Vector3(nowPos.x,nowPos.y+_yOffset*lerp,nowPos.z);
		}
	}
}
