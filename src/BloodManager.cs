/*
 * Queues floating blood numbers per actor and shows each one when it is due. It reuses inactive
 * child objects or instantiates a template under this object. PlayBlood queues a task only when an
 * instance exists, Update shows due tasks, and the BattleOver and GameShutdown events clear the
 * queue and hide all children.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class BloodManager : MonoBehaviourX
{
	private class Task
	{
		public int actorId; 
		public int bloodType;
		public string text;
		public float delay;
	}
	
	private const float MIN_INTERVAL = 0.1f;
	
	//血量飘动模版
	private GameObject bloodTemplate ;
	private List<Task> task = new List<Task>();
	private Dictionary<int, float> actorLastTaskTime = new Dictionary<int, float>();
	
	/// <summary>
	/// The instance is set in the constructor, so Ins stays null until Unity creates the component.
	/// </summary>
	private BloodManager()
	{
		instance = this;
	}
    
	private static BloodManager instance = null;
	
	public static BloodManager Ins
	{
		get { 
			return instance;	
		}
	}
	
	void Start()
	{
		scope.Listen ("BattleOver", OnBattleOver);				// 战斗结束
		scope.Listen ("GameShutdown", OnBattleOver);			// 游戏退出 	
	}
	
	private void OnBattleOver(object[] args)
	{
		ClearAll();	
	}
	
	private void ClearAll()
	{
		task.Clear();
		actorLastTaskTime.Clear();
		NGUITools.SetActiveChildren(gameObject, false);		
	}
	
	public void Update()
	{
		if (task.Count <= 0)
		{
			return;
		}
		for(int i=task.Count-1;i >= 0;--i)
		{
			Task t = task[i];
			// Tasks that are not yet due stay queued. The backward loop lets RemoveAt take out
			// shown tasks without skipping others.
			if (Time.time < t.delay)
			{
				continue;
			}
			int allNum = transform.childCount;
			GameObject go = null;
			// The first inactive child is reused, and a new one is made only when all children are
			// active.
			for(int j =0;j<allNum;j++)
			{
				GameObject child = this.transform.GetChild(j).gameObject;
				if (!child.activeSelf)
				{
					go = child;
					break;
				}	
			}
			if ( null == go)
			{
				if ( null == bloodTemplate)
				{
					bloodTemplate = (GameObject)ResourceMgr.Load("UILayout/Control/UI_BloodUp") ;
					if ( null == bloodTemplate)
					{
						// If the template can't be loaded, Update returns and the task stays
						// queued, so it is tried again on the next frame.
						return;
					}
				}
				GameObject newgo = GameObject.Instantiate(bloodTemplate) as GameObject;
				newgo.transform.parent = this.transform;
				go = newgo ;
				go.layer = (int)LAYER_ID.UI;
				go.transform.localScale = Vector3.one;
			}
			BloodUp bloodAi = go.GetComponent<BloodUp>() ;
			bool running = bloodAi.initBlood(t.actorId, t.bloodType, t.text) ;
			// The child stays active only while initBlood reports it running, and the task is
			// removed either way.
			NGUITools.SetActiveSelf(go, running);
			task.RemoveAt(i);
		}
	}
	
	private void _PlayBlood(int id, int type, string text, float delay)
	{
		Task t = new Task();
		t.actorId = id;
		t.bloodType = type;
		t.text = text;
		t.delay = Time.time + delay;
		// Keeps one actor's numbers at least MIN_INTERVAL apart: if the last one is due at 5.0 and
		// a new one asks for 5.05, it moves to 5.1.
		float targetTime = 0;
		if (actorLastTaskTime.TryGetValue(id, out targetTime))
		{
			if (t.delay < targetTime + MIN_INTERVAL)
			{
				t.delay = targetTime + MIN_INTERVAL;
			}
			actorLastTaskTime[id] = t.delay;
		}
		else 
		{
			actorLastTaskTime.Add(id, t.delay);
		}
		task.Add(t);
	}
	
	public static void PlayBlood(int id, int type, string text, float delay = 0)
	{
		if (instance)
		{
			instance._PlayBlood(id, type, text, delay);
		}
	}
}
