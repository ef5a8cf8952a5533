/*
 * Animates a UISlider value and a UILabel number from zero up to their targets over set durations,
 * each with its own start time. Setting a value or a duration restarts that clock, and a zero
 * duration leaves it idle.
 */
using UnityEngine;

public class RollNumber : MonoBehaviour {
	public UISlider slider;
	public UILabel label;
	
	private float _startTime;
	private float _progressValue;
	private float _progressTotalTime;
	
	private float _numStartTime;
	private float _rollNumValue;
	private float _rollNumTotalTime;
	
	
	public float progressValue{
		set{_startTime=Time.time;_progressValue = value;}
	}
	public float progressTotalTime{
		set{_startTime=Time.time;_progressTotalTime = value;}
	}
	public float rollNumValue{
		set{_numStartTime=Time.time;_rollNumValue = value;}
	}
	public float rollNumTotalTime{
		set{_numStartTime=Time.time;_rollNumTotalTime = value;}
	}
	
	void Start () {
		// Replaces any references assigned in the inspector with the components on this same
		// object.
		slider=gameObject.GetComponent<UISlider>();
		label=gameObject.GetComponent<UILabel>();
	}
	void Update () {
		ShowProgress();
		ShowNumber();
	}
	
	//显示进度条
	public void ShowProgress(){
		if(slider==null && label==null){
			Debug.LogError("RollNumber组件不存在，对象名:"+gameObject.name);
			return;
		}
		if(_progressTotalTime==0f) return;
		
		float elapsed=0;
		
		// When time runs out, the exact target is written and both fields are reset to zero, so
		// later frames return early.
		if(_startTime+_progressTotalTime<=Time.time){
			slider.value=_progressValue;
			_progressValue=0f;
			_progressTotalTime=0f;
		}else{
			elapsed=Time.time-_startTime;
			float scale=elapsed/_progressTotalTime;
			slider.value=_progressValue*scale;
		}
	}
	//显示数字
	public void ShowNumber(){
		if(slider==null && label==null){
			Debug.LogError("RollNumber组件不存在，对象名:"+gameObject.name);
			return;
		}
		if(_rollNumTotalTime==0f) return;
		
		float elapsed=0;
		
		if(_numStartTime+_rollNumTotalTime<=Time.time){
			label.text=Mathf.Floor(_rollNumValue).ToString();
			_rollNumValue=0f;
			_rollNumTotalTime=0f;
		}else{
			elapsed=Time.time-_numStartTime;
			float scale=elapsed/_rollNumTotalTime;
			// For example, a value of 100 over 2 s shows floor(100 * 0.5 / 2) = 25 after half a
			// second.
			label.text=Mathf.Floor(_rollNumValue*scale).ToString();
		}
	}
}
