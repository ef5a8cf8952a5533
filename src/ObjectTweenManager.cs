/*
 * Runs timed UI tweens on copies of game objects. A static Play call becomes a task that either
 * starts at once or waits in a delay list. Enter clones the object under the manager and attaches
 * one NGUI tweener through AddTween. Each frame, Update retires a task once its tweener's finish
 * callback has cleared the task's running flag, and Leave then destroys the clone and calls the
 * Lua callback. A call that shares a sequence id with a live task adds a tween to that task
 * instead of starting a new one.
 */
using System;
using System.Collections.Generic;
using LuaInterface;
using UnityEngine;

public class ObjectTweenManager : MonoBehaviourX
{
	public enum TweenType
	{
		MoveTo = 1,
		ScaleTo,
		AlphaTo,
	}

	/// <summary>
	/// Parameters for one AddTween call; vFrom and vTo feed MoveTo and ScaleTo, while fFrom and fTo
	/// feed AlphaTo.
	/// </summary>
	public struct TweenArgs
	{
		public bool worldSpace;
		public Vector3 vFrom;
		public Vector3 vTo;

		public float fFrom;
		public float fTo;

		public float duration;
		/// <summary>
		/// Runs when the tweener finishes; tasks pass their own OnFinishedDestroyTheTween here so
		/// the tween's end also ends the task.
		/// </summary>
		public CallDelegate callback;

		/// <summary>
		/// On a MoveTo, the template's animation curve and duration replace the default curve and
		/// args.duration.
		/// </summary>
		public UITweener template;

		public delegate void CallDelegate();
	}

	/// <summary>
	/// Lifecycle run by the manager: Enter once when the task becomes active, Update every frame
	/// until it returns false, then Leave once. The base Update returns false, so a plain Task
	/// would be left on its first frame.
	/// </summary>
	public class Task
	{
		public GameObject go;
		/// <summary>
		/// Absolute start time in Time.time seconds, not a relative delay; the Add*Action methods
		/// store Time.time plus the requested delay.
		/// </summary>
		public float delay;
		public float duration;
		public LuaFunction luaCallBack;
		/// <summary>
		/// -1 means no sequence; any other value lets later calls with the same id join this task
		/// while it is in the active list.
		/// </summary>
		public int seqId = -1;

		public virtual void Enter()
		{
		}

		public virtual void Leave()
		{
		}

		public virtual void AddAction(TweenType type, TweenArgs tArgs)
		{
		}

		public virtual bool Update()
		{
			return false;
		}
	}

	/// <summary>
	/// Flies a clone of go between two positions; the callback of the MoveTo added in Enter is the
	/// only thing that ends the task.
	/// </summary>
	public class FlyTask : Task
	{
		public Vector3 from = Vector3.zero;
		public Vector3 to = Vector3.zero;

		public List<UITweener> actionList = new List<UITweener>(); // 飞行动作

		private GameObject clone;
		public bool isEnableScale;
		public bool isEnableAlpha;
		private bool running = true;
		public UITweener template;

		/// <summary>
		/// With no manager, Enter returns before cloning anything or starting a tween.
		/// </summary>
		public override void Enter()
		{
			if (!ObjectTweenManager.Ins)
				return;
			// The tween runs on a copy parented under the manager with unit local scale, so the
			// source go is left untouched.
			clone = UnityEngine.Object.Instantiate(go) as GameObject;
			clone.transform.parent = ObjectTweenManager.Ins.transform;
			clone.transform.localScale = Vector3.one;
			TweenArgs args = new TweenArgs();
			args.vFrom = from;
			args.vTo = to;
			args.duration = duration;
			args.callback = OnFinishedDestroyTheTween;
			args.template = template;
			AddAction(TweenType.MoveTo,args);
		}

		/// <summary>
		/// Called once after Update returns false; the clone is destroyed first, along with any
		/// tweeners on it, and the Lua callback runs last.
		/// </summary>
		public override void Leave()
		{
			if (clone != null)
				GameObject.Destroy(clone);

			actionList.Clear();
			if (luaCallBack != null)
				luaCallBack.Call();
		}

		/// <summary>
		/// Tweens always go on the clone, never on the source object; a null result from AddTween
		/// is not recorded.
		/// </summary>
		public override void AddAction(TweenType type, TweenArgs tArgs)
		{
			UITweener tweener = ObjectTweenManager.instance.AddTween(clone, type, tArgs);
			if (tweener != null)
				actionList.Add(tweener);
		}

		public override bool Update()
		{
			return running;
		}

		/// <summary>
		/// Hooked to the first tween's onFinished; clearing running makes the next manager Update
		/// call Leave and drop the task.
		/// </summary>
		public void OnFinishedDestroyTheTween()
		{
			running = false;
		}
	}

	/// <summary>
	/// Same lifecycle as FlyTask, but runs a TweenScale between two scale vectors and uses no
	/// template.
	/// </summary>
	public class ScaleTask : Task
	{
		public Vector3 from = Vector3.zero;
		public Vector3 to = Vector3.zero;

		public List<UITweener> actionList = new List<UITweener>();

		private GameObject clone;
		public bool isEnableScale;
		public bool isEnableAlpha;
		private bool running = true;

		public override void Enter()
		{
			if (!ObjectTweenManager.Ins)
				return;
			clone = UnityEngine.Object.Instantiate(go) as GameObject;
			clone.transform.parent = ObjectTweenManager.Ins.transform;
			clone.transform.localScale = Vector3.one;
			TweenArgs args = new TweenArgs();
			args.vFrom = from;
			args.vTo = to;
			args.duration = duration;
			args.callback = OnFinishedDestroyTheTween;
			AddAction(TweenType.ScaleTo,args);
		}

		public override void Leave()
		{
			if (clone != null)
				GameObject.Destroy(clone);

			actionList.Clear();
			if (luaCallBack != null)
				luaCallBack.Call();
		}

		public override void AddAction(TweenType type, TweenArgs tArgs)
		{
			UITweener tweener = ObjectTweenManager.instance.AddTween(clone, type, tArgs);
			if (tweener != null)
				actionList.Add(tweener);
		}

		public override bool Update()
		{
			return running;
		}

		public void OnFinishedDestroyTheTween()
		{
			running = false;
		}
	}

	/// <summary>
	/// Same lifecycle as FlyTask, driving a TweenAlpha between two float alpha values that both
	/// default to 1.
	/// </summary>
	public class AlphaTask : Task
	{
		public float from = 1;
		public float to = 1;

		public List<UITweener> actionList = new List<UITweener>();

		private GameObject clone;
		public bool isEnableScale;
		public bool isEnableAlpha;
		private bool running = true;

		public override void Enter()
		{
			if (!ObjectTweenManager.Ins)
				return;
			clone = UnityEngine.Object.Instantiate(go) as GameObject;
			clone.transform.parent = ObjectTweenManager.Ins.transform;
			clone.transform.localScale = Vector3.one;
			TweenArgs args = new TweenArgs();
			args.fFrom = from;
			args.fTo = to;
			args.duration = duration;
			args.callback = OnFinishedDestroyTheTween;
			AddAction(TweenType.AlphaTo,args);
		}

		public override void Leave()
		{
			if (clone != null)
				GameObject.Destroy(clone);

			actionList.Clear();
			if (luaCallBack != null)
				luaCallBack.Call();
		}

		public override void AddAction(TweenType type, TweenArgs tArgs)
		{
			UITweener tweener = ObjectTweenManager.instance.AddTween(clone, type, tArgs);
			if (tweener != null)
				actionList.Add(tweener);
		}

		public override bool Update()
		{
			return running;
		}

		public void OnFinishedDestroyTheTween()
		{
			running = false;
		}
	}

	/// <summary>
	/// Active tasks, polled every frame by Update.
	/// </summary>
	public List<Task> task = new List<Task>(); //当前的task
	/// <summary>
	/// Tasks whose start time has not come yet; they have not been entered, and seqId lookups only
	/// search the active list, so a later call cannot join them.
	/// </summary>
	private List<Task> waitList = new List<Task>();

	#region singleton
	public static ObjectTweenManager instance = null;
	public static ObjectTweenManager Ins
	{
		get
		{
			return instance;
		}
	}

	/// <summary>
	/// Unity runs this when it creates the component, so Ins points at the most recently
	/// constructed manager.
	/// </summary>
	private ObjectTweenManager()
	{
		instance = this;
	}
	#endregion

	#region static functions
	/// <summary>
	/// Dereferences instance, so a manager must exist first; template is an object whose UITweener
	/// supplies the curve and duration.
	/// </summary>
	public static void PlayFly(GameObject go, Vector3 from, Vector3 to, float duration, LuaFunction lua, int seqId = -1, float delay = 0f,
							   GameObject template = null)
	{
		instance.AddPlayFlyAction(go, from, to, duration, lua, seqId, delay, template);
	}

	/// <summary>
	/// Maps a world-space start point into UI space: the main camera gives its screen position, the
	/// camera for layer 8 turns that back into a world point, and z is zeroed. The destination is
	/// passed through unchanged. Returns silently if either camera is missing.
	/// </summary>
	static public void PlaySceneFlyToUI(GameObject go, Vector3 from, Vector3 to, float duration, LuaFunction lua, int seqId = -1,
										float delay = 0f, GameObject template = null)
	{
		if (Camera.main == null)
		{
			return;
		}
		Camera uiCamera = NGUITools.FindCameraForLayer((int)LAYER_ID.UI);
		if (uiCamera == null)
		{
			return;
		}
		Vector3 v = Camera.main.WorldToScreenPoint(from);
		Vector3 viewPos = uiCamera.ScreenToWorldPoint(v);
		viewPos.z = 0;
		PlayFly(go, viewPos, to, duration, lua, seqId, delay, template);
	}

	/// <summary>
	/// Like PlaySceneFlyToUI, but converts both from and to from scene space into UI space.
	/// </summary>
	static public void PlaySceneFlyToUI2(GameObject go, Vector3 from, Vector3 to, float duration, LuaFunction lua, int seqId = -1,
										 float delay = 0f, GameObject template = null)
	{
		if (Camera.main == null)
		{
			return;
		}
		Camera uiCamera = NGUITools.FindCameraForLayer((int)LAYER_ID.UI);
		if (uiCamera == null)
		{
			return;
		}
		Vector3 v = Camera.main.WorldToScreenPoint(from);
		Vector3 viewPos = uiCamera.ScreenToWorldPoint(v);
		viewPos.z = 0;
		v = Camera.main.WorldToScreenPoint(to);
		Vector3 desPos = uiCamera.ScreenToWorldPoint(v);
		desPos.z = 0;
		PlayFly(go, viewPos, desPos, duration, lua, seqId, delay, template);
	}

	public static void PlayScale(GameObject go, Vector3 from, Vector3 to, float duration, LuaFunction lua, int seqId = -1, float delay = 0f)
	{
		instance.AddPlayScaleAction(go, from, to, duration, lua, seqId, delay);
	}


	public static void PlayAlpha(GameObject go, float from, float to, float duration, LuaFunction lua, int seqId = -1, float delay = 0f)
	{
		instance.AddPlayAlphaAction(go, from, to, duration, lua, seqId, delay);
	}
	#endregion

	/// <summary>
	/// Attaches one NGUI tweener of the given type to go and returns it, or returns null when go is
	/// null or the type is not handled.
	/// </summary>
	public UITweener AddTween(GameObject go, TweenType type, TweenArgs args)
	{
		if (go != null)
		{
			if (type == TweenType.MoveTo)
			{
				TweenPosition temp = go.GetComponent<TweenPosition>();
				// An existing TweenPosition (copied with the source object, or the move of a task
				// joined by sequence id) takes the new args and callback and restarts, as an added
				// one starts.
				if (temp == null)
					temp = go.AddComponent<TweenPosition>();
				// Positions are world coordinates, which is why the scene-to-UI helpers
				// convert into the UI camera's world space.
				temp.worldSpace = true;
				temp.from = args.vFrom;
				temp.to = args.vTo;
				temp.duration = args.duration;
				// A template overrides args.duration; for example, args of 0.5 s with a 0.8 s
				// template tween gives a 0.8 s run.
				if (args.template != null)
				{
					temp.animationCurve = args.template.animationCurve;
					temp.duration = args.template.duration;
				}
				if (args.callback != null)
				{
					// The anonymous delegate captures args, so the struct's callback is
					// invoked when the tween's onFinished fires.
					EventDelegate ed = new EventDelegate(delegate
						{
							args.callback();
						});
					EventDelegate.Add(temp.onFinished, ed);
				}
				temp.ResetToBeginning();
				temp.PlayForward();
				return temp;
			}
			else if (type == TweenType.ScaleTo)
			{
				TweenScale temp = go.GetComponent<TweenScale>();
				if (temp == null)
					temp = go.AddComponent<TweenScale>();
				temp.from = args.vFrom;
				temp.to = args.vTo;
				temp.duration = args.duration;
				if (args.callback != null)
				{
					EventDelegate ed = new EventDelegate(
						delegate
						{
							args.callback();
						});
					EventDelegate.Add(temp.onFinished, ed);
				}
				temp.ResetToBeginning();
				temp.PlayForward();
				return temp;
			}
			else if (type == TweenType.AlphaTo)
			{
				TweenAlpha temp = go.GetComponent<TweenAlpha>();
				if (temp == null)
					temp = go.AddComponent<TweenAlpha>();
				temp.from = args.fFrom;
				temp.to = args.fTo;
				temp.duration = args.duration;
				if (args.callback != null)
				{
					EventDelegate ed = new EventDelegate(
						delegate
						{
							args.callback();
						});
					EventDelegate.Add(temp.onFinished, ed);
				}
				temp.ResetToBeginning();
				temp.PlayForward();
				return temp;
			}
			Debug.LogWarning("clone Object is null");
		}
		return null;
	}

	/// <summary>
	/// Searches the active tasks from newest to oldest for one with the same seqId (other than -1)
	/// and adds a MoveTo to it. That tween adds no callback; on a task that already moves, it
	/// restarts the task's move with the new positions, so the task ends when that move does. If
	/// no task matches, a new FlyTask is built.
	/// </summary>
	private void AddPlayFlyAction(GameObject go, Vector3 from, Vector3 to, float duration, LuaFunction lua, int seqId, float delay, GameObject uit)
	{
		UITweener template = null;
		if (uit != null)
		{
			template = uit.GetComponent<UITweener>();
		}
		int cnt = this.task.Count;
		for (int i = cnt - 1; i >= 0; i--)
		{
			Task ta = this.task[i];
			if (seqId != -1 && ta.seqId == seqId)
			{
				TweenArgs args = new TweenArgs();
				args.vFrom = from;
				args.vTo = to;
				args.duration = duration;
				args.template = template;
				ta.AddAction(TweenType.MoveTo,args);
				return;
			}
		}
		FlyTask task = new FlyTask();
		task.go = go;
		task.from = from;
		task.to = to;
		task.duration = duration;
		task.luaCallBack = lua;
		// Example: at Time.time 10 with a delay of 0.5, the task waits until the first Update
		// where Time.time is at least 10.5.
		task.delay = Time.time + delay;
		task.seqId = seqId;
		task.template = template;
		// A delay of zero or less starts the task within this call.
		if (delay > 0f)
		{
			waitList.Add(task);
		}
		else
		{
			task.Enter();
			this.task.Add(task);
		}
	}

	#region 缩放

	/// <summary>
	/// Same join-or-create rule as AddPlayFlyAction, but creates a ScaleTask and passes no
	/// template.
	/// </summary>
	private void AddPlayScaleAction(GameObject go, Vector3 from, Vector3 to, float duration, LuaFunction lua, int seqId, float delay)
	{
		int cnt = this.task.Count;
		for (int i = cnt - 1; i >= 0; i--)
		{
			Task ta = this.task[i];
			if (seqId != -1 && ta.seqId == seqId)
			{
				TweenArgs args = new TweenArgs();
				args.vFrom = from;
				args.vTo = to;
				args.duration = duration;
				ta.AddAction(TweenType.ScaleTo,args);
				return;
			}
		}
		ScaleTask task = new ScaleTask();
		task.go = go;
		task.from = from;
		task.to = to;
		task.duration = duration;
		task.luaCallBack = lua;
		task.delay = Time.time + delay;
		task.seqId = seqId;
		if (delay > 0f)
		{
			waitList.Add(task);
		}
		else
		{
			task.Enter();
			this.task.Add(task);
		}
	}

	#endregion

	#region 透明度

	/// <summary>
	/// Same join-or-create rule, with float alpha values and an AlphaTask.
	/// </summary>
	private void AddPlayAlphaAction(GameObject go, float from, float to, float duration, LuaFunction lua, int seqId, float delay)
	{
		int cnt = this.task.Count;
		for (int i = cnt - 1; i >= 0; i--)
		{
			Task ta = this.task[i];
			if (seqId != -1 && ta.seqId == seqId)
			{
				TweenArgs args = new TweenArgs();
				args.fFrom = from;
				args.fTo = to;
				args.duration = duration;
				ta.AddAction(TweenType.AlphaTo,args);
				return;
			}
		}
		AlphaTask task = new AlphaTask();
		task.go = go;
		task.from = from;
		task.to = to;
		task.duration = duration;
		task.luaCallBack = lua;
		task.delay = Time.time + delay;
		task.seqId = seqId;
		if (delay > 0f)
		{
			waitList.Add(task);
		}
		else
		{
			task.Enter();
			this.task.Add(task);
		}
	}

	#endregion
	void Start()
	{
		// On GameShutdown both lists are emptied without calling Leave, so no clone is destroyed
		// here and no Lua callback fires.
		scope.Listen("GameShutdown",(args) =>
		{
			waitList.Clear();
			task.Clear();
		} );
	}

	/// <summary>
	/// Promotes waiting tasks that are due, then polls the active ones; both loops run backwards so
	/// RemoveAt never skips the next element.
	/// </summary>
	void Update()
	{
		float currentTime = Time.time;
		int cnt = waitList.Count;
		for (int i = cnt - 1; i >= 0; i--)
		{
			Task task = waitList[i];
			if (currentTime >= task.delay)
			{
				// A task promoted here is polled by the second loop in the same frame.
				task.Enter();
				this.task.Add(task);
				waitList.RemoveAt(i);
			}
		}

		cnt = task.Count;
		for (int i = cnt - 1; i >= 0; i--)
		{
			Task task = this.task[i];
			// A task whose Update returns false gets Leave and is removed in the same pass.
			if (!task.Update())
			{
				task.Leave();
				this.task.RemoveAt(i);
			}
		}
	}
}
