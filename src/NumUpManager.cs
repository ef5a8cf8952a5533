/*
 * Shows floating text labels from a shared prefab, driven as tasks through two lists. Delayed
 * tasks wait in waitList until their start time, then enter and move to task, where each frame
 * asks whether they are still running. Skill text rises and fades, while equipment text stays in
 * place, fades, and is refreshed rather than duplicated for the same seqId. A task ends when its
 * tween's finish callback clears its running flag, after which Update calls Leave to destroy its
 * label.
 */
using UnityEngine;
using System.Collections.Generic;

public class NumUpManager : MonoBehaviour
{
    public List<NumUpManager.Task> task = new List<NumUpManager.Task>();
    private List<NumUpManager.Task> waitList = new List<NumUpManager.Task>();
    private GameObject template;

    private static NumUpManager instance = null;
    public static NumUpManager Ins {
        get {
            return instance;
        }
    }

    /// <summary>
    /// The constructor records the instance, so the static Play methods do nothing until a manager
    /// exists.
    /// </summary>
    NumUpManager() {
        instance = this;
    }

    private void AddSkillLvUp(float x, float y, float length, string text, float delay, float duration, int fontSize, Color color)
    {
        SkillTask t = new SkillTask();
        t.start = new Vector3(x, y, 0.0f);
        t.text = text;
        // delay becomes an absolute Time.time so Update can compare it directly. Example: with
        // delay 0.5 at time 10, the task enters once time reaches 10.5.
        t.delay = Time.time + delay;
        t.length = length;
        t.color = color;
        t.timeLen = duration;
        t.fontSize = fontSize;

        if(delay > 0)
        {
            waitList.Add(t);
        }
        else
        {
            t.Enter();
            task.Add(t);
        }
    }

    private void AddEquipUse(float x, float y, string text, int seqId, float delay, float duration, int fontSize, Color color)
    {
        // Only entered tasks are searched, so a task with the same seqId that is still in waitList
        // is not reused.
        int len = task.Count;
        // 如果是同一个装备的刷新，那么就不需要重新生成一个特效
        for(int i = len - 1; i >= 0; --i)
        {
            Task t = task[i];
            if(t is EquipTask)
            {
                EquipTask e = t as EquipTask;
                // A match keeps its label and restarts its fade with the new text; the new
                // position, colour and timing are ignored.
                if(e.SameTask(seqId))
                {
                    e.text = text;
                    e.replay();
                    return;
                }
            }
        }
        EquipTask et = new EquipTask();
        et.text = text;
        et.start = new Vector3(x, y, 0.0f);
        et.delay = Time.time + delay;
        et.seqId = seqId;
        et.color = color;
        et.timeLen = duration;
        et.fontSize = fontSize;

        if(delay > 0)
        {
            waitList.Add(et);
        }
        else 
        {
            et.Enter();
            task.Add(et);
        }
    }

    void Update()
    {
        float time = Time.time;
        int len = waitList.Count;
        // Both loops run backwards so that RemoveAt does not shift entries not yet visited.
        for(int i = len - 1; i >= 0; --i)
        {
            Task t = waitList[i];
            if(time >= t.delay)
            {
                t.Enter();
                task.Add(t);
                waitList.RemoveAt(i);
            }
        }
        // The count is read after the wait list is drained, so tasks that entered this frame are
        // also updated this frame.
        len = task.Count;
        for(int i = len - 1; i >= 0; --i)
        {
            Task t = task[i];
            if(t.Update() == false)
            {
                t.Leave();
                task.RemoveAt(i);
            }
        }
    }
    /// <summary>
    /// The prefab is loaded once and cached. If loading fails, an empty GameObject is cached
    /// instead, so later calls neither retry nor return null, and its clones simply lack a label
    /// and tweens.
    /// </summary>
    public GameObject getPrefab()
    {
        if(template == null)
        {
            template = ResourceMgr.Load("UILayout/Control/UI_LabelFadeOut") as GameObject;
            if(template == null)
            {
                Debug.LogError(string.Format("Load Internal Prefab: {0} Fail!", "UILayout/Control/UI_LabelFadeOut"));
                template = new GameObject();
            }
        }
        return template;
    }

    public static void PlayUpNum(float x, float y, float length, string text, float delay,
                                 float duration, int fontSize, float r, float g, float b)
    {
        if (instance)
        {
            Color color = new Color(r, g, b);
            instance.AddSkillLvUp(x, y, length, text, delay, duration, fontSize, color);
        }
    }

    /// <summary>
    /// With the default colour arguments, the text is opaque black.
    /// </summary>
    public static void PlayFadeNum(float x, float y, string text, int seqId, float delay = 0.0f,
                                   float duration = 1.0f, int fontSize = 24,float r = 0f, float g = 0f, float b = 0f)
    {
        if(instance)
        {
            Color color = new Color(r, g, b);
            instance.AddEquipUse(x, y, text, seqId, delay, duration, fontSize, color);
        }
    }
    public class Task
    {
        public Vector3 start = Vector3.zero;
        public float delay;
        public float timeLen;
        public int fontSize;

        public string text = string.Empty;
        public Color color = Color.black;

        public virtual void Enter()
        {
        }

        public virtual void Leave()
        {
        }

        /// <summary>
        /// A plain Task reports itself finished at once and is removed on its first update.
        /// </summary>
        public virtual bool Update()
        {
            return false;
        }
    }
    public class SkillTask : Task
    {
        public float length;
        private GameObject go;
        private bool running = true;

        public override void Enter()
        {
            // Ins is read directly here, so Enter assumes the manager exists; the Play methods
            // only create tasks when it does.
            GameObject template = NumUpManager.Ins.getPrefab();
            if (template == null)
            {
                return;
            }
            // 节点属性设置
            go = GameObject.Instantiate(template) as GameObject;
            TweenPosition tp = go.GetComponent<TweenPosition>();
            if (tp != null)
            {
                tp.worldSpace = true;
                tp.from = start;
                // The label travels straight up by length in world space over timeLen seconds, and
                // fades over the same time.
                Vector3 end = new Vector3(start.x, start.y + length, 0.0f);
                tp.to = end;
                tp.duration = this.timeLen;
            }
            TweenAlpha ta = go.GetComponent<TweenAlpha>();
            if (ta != null)
            {
                ta.duration = this.timeLen;
            }
            go.transform.parent = NumUpManager.Ins.gameObject.transform;
            go.transform.localScale = Vector3.one;
            UILabel label = go.GetComponent<UILabel>();
            if (label != null)
            {
                label.text = this.text;
                label.color = this.color;
                label.fontSize = this.fontSize;
            }
            if (tp != null)
            {
                // The task ends when the position tween finishes.
                EventDelegate.Add(tp.onFinished, OnFinishedDestroyTheTween);
            }
        }

        public override void Leave()
        {
            if (go != null)
            {
                GameObject.Destroy(go);
            }
        }

        public override bool Update()
        {
            return this.running;
        }

        public void OnFinishedDestroyTheTween()
        {
            this.running = false;
        }
    }
    public class EquipTask : Task
    {
        private GameObject go;
        private bool running = true;
        public int seqId;

        public bool SameTask(int sid)
        {
            // A task whose fade has finished is not matched, even before Update removes it, so a
            // fresh label is made instead.
            return this.seqId == sid && this.running;
        }

        public override void Enter()
        {
            GameObject template = NumUpManager.Ins.getPrefab();
            if (template == null)
            {
                return;
            }
            go = GameObject.Instantiate(template) as GameObject;
			TweenPosition tp = go.GetComponent<TweenPosition>();
			// 位置固定
			if(tp)
			{
				// Disabling the position tween keeps the label where start places it.
				tp.enabled = false;
			}
            go.transform.parent = NumUpManager.Ins.gameObject.transform;
            go.transform.localScale = Vector3.one;
            go.transform.position = start;
            UILabel label = go.GetComponent<UILabel>();
            if (label != null)
            {
                label.text = this.text;
                label.color = this.color;
                label.fontSize = this.fontSize;
                label.trueTypeFont = Singleton<UIRes>.Ins.zongyiFont;
            }

            TweenAlpha ta = go.GetComponent<TweenAlpha>();
            if (ta)
            {
                ta.duration = timeLen;
                // Unlike SkillTask, the end of this task is tied to the alpha tween, so a replay
                // that restarts that tween extends the task's life.
                EventDelegate.Add(ta.onFinished, OnFinishedDestroyTheTween);
            }
        }

        public override void Leave()
        {
            if(go != null)
            {
                GameObject.Destroy(go);
            }
        }

        public void replay()
        {
            UILabel label = go.GetComponent<UILabel>();
            if (label != null)
            {
                label.text = this.text;
            }
            TweenAlpha ta = go.GetComponent<TweenAlpha>();
            if (ta)
            {
                // Rewinding before playing forward restarts the fade from its start value, even if
                // it was midway.
                ta.ResetToBeginning();
                ta.PlayForward();
            }
        }

        public override bool Update()
        {
            return this.running;
        }

        public void OnFinishedDestroyTheTween()
        {
            this.running = false;
        }
    }
}
