/*
 * Static helpers that let Lua scripts drive NGUI: they split rich text into a Lua table, bind Lua
 * callbacks to tween, click, drag, press, touch, tap and toggle events, map small integer codes to
 * NGUI enums, and create labels, sprites, textures and prefabs under a parent panel or widget. The
 * creation helpers share one coordinate rule: x and y are measured from the parent's top-left
 * corner and turned into centred local positions by subtracting half the parent's width and adding
 * half its height. New widgets get a depth above their parent's. Further helpers clear non-system
 * UI under the root and show or hide the UI camera.
 */
using System;
using LuaInterface;
using UnityEngine;

public static class UIHelper
{
    /// <summary>
    /// Fills t with one entry per plain character and one per brace-delimited token, starting at
    /// Lua's index 1. For example "a{b}c" gives t[1]="a", t[2]="{b}", t[3]="c". Entries already in
    /// t past the last written index are left in place.
    /// </summary>
    public static void SplitRichText(string str, LuaTable t)
    {
        if (t == null)
        {
            Debug.LogError("SplitRichText LuaTable is null");
            return;
        }
        int index = 0, startIndex = 1;
        while (index < str.Length)
        {
            string chartemp = str.Substring(index, 1);
            if (chartemp == "{")
            {
                // A "{" with no closing brace after it takes the rest of the text.
                int next = str.IndexOf("}", index);
                if (next < 0) next = str.Length - 1;
                // The length counts both braces, so the token keeps its delimiters.
                chartemp = str.Substring(index, next - index + 1);
                index = next + 1;
            }
            else
                ++index;
            t[startIndex] = chartemp;
            ++startIndex;
        }
    }

    /// <summary>
    /// The large default bounds let the text take its natural size; LabelHelper does the measuring.
    /// </summary>
    public static Vector2 GetTextPrintedSize(string str, int width = 9999, int height = 9999, int fontSize = 0)
    {
        return LabelHelper.GetTextPrintedSize(str, width, height, fontSize);
    }

    public static void BindTweenCallback(UITweener tween, LuaFunction lf)
    {
        // The closure captures the Lua function, and a null lf makes the callback do nothing when
        // the tween finishes.
        EventDelegate ed = new EventDelegate(delegate()
        {
            if (lf != null)
                lf.Call();
        });
        // Clearing first turns this into a replace: only the newest callback stays bound, so
        // binding twice does not call Lua twice.
        tween.onFinished.Clear();
        EventDelegate.Add(tween.onFinished, ed);
    }

    public static void ClearTweenCallback(UITweener tween)
    {
        if (tween != null)
        {
            tween.onFinished.Clear();
        }
    }

    public static void BindClickEvent(GameObject go, LuaFunction lua)
    {
        if (go != null)
        {
            // Assigning onClick replaces any earlier handler on this listener instead of adding
            // one; the clicked object is not passed on to Lua.
            UIEventListener.Get(go).onClick = delegate(GameObject o)
            {
                lua.Call();
            };
        }
        else
            Debug.LogWarning("UIHelper::BindClickEvent go=nil!");
    }

    public static void BindDragEvent(GameObject go, LuaFunction lua)
    {
        if (go != null)
        {
            UIEventListener.Get(go).onDrag = delegate(GameObject o, Vector2 delta)
            {
                // Lua receives this event's drag delta as a Vector2.
                lua.Call(delta);
            };
        }
        else
            Debug.LogWarning("UIHelper::BindDragEvent go=nil!");
    }

    public static void BindPressEvent(GameObject go, LuaFunction luaFun)
    {
        if (go != null)
        {
            // The position comes from the touch or mouse that raised the event.
            UIEventListener.Get(go).onPress = delegate(GameObject o, bool state)              
            {
                float posX = 0f;
                float posY = 0f;
                Vector2 touch = UICamera.currentTouch.pos;
                posX = touch.x;
                posY = touch.y;
                // The screen point is converted by the camera that handled the event, and z is
                // dropped; Lua gets true on press and false on release together with that world
                // position.
                Vector3 nodeWorldPos = UICamera.currentCamera.ScreenToWorldPoint(new Vector3(posX, posY, 0f));
                luaFun.Call(state, new Vector2(nodeWorldPos.x, nodeWorldPos.y));
            };
        }
        else
            Debug.LogWarning("UIHelper::BindPressEvent go=nil!");
    }

    /// <summary>
    /// Binds through a UIEventTrigger that is added when missing, and clears each list before
    /// adding, so every event keeps exactly one Lua handler. Touch receives world x and y as two
    /// numbers and release receives nothing. A null go is ignored without a warning, unlike the
    /// listener-based binders.
    /// </summary>
    public static void BindTouchEvent(GameObject go, LuaFunction touch, LuaFunction release)
    {
        if (go != null)
        {
            UIEventTrigger trigger = go.GetComponent<UIEventTrigger>();
            if (trigger == null)
            {
                trigger = go.AddComponent<UIEventTrigger>();
            }
            EventDelegate onPress = new EventDelegate(delegate() 
            {
                float posX = 0f;
                float posY = 0f;

                Vector2 touch0 = UICamera.currentTouch.pos;
                posX = touch0.x;
                posY = touch0.y;

                Vector3 nodeWorldPos = UICamera.currentCamera.ScreenToWorldPoint(new Vector3(posX, posY, 0f));
                touch.Call(nodeWorldPos.x, nodeWorldPos.y);
            });
            EventDelegate onRelease = new EventDelegate(delegate() { release.Call(); });
            trigger.onPress.Clear();
            trigger.onPress.Add(onPress);
            trigger.onRelease.Clear();
            trigger.onRelease.Add(onRelease);
        }
    }

    /// <summary>
    /// This overload binds drag-over and drag-out notifications on the trigger, while the
    /// two-argument version binds the drag delta; each call replaces the earlier handlers.
    /// </summary>
    public static void BindDragEvent(GameObject go, LuaFunction dragOver, LuaFunction dragOut)
    {
        if (go != null)
        {
            UIEventTrigger trigger = go.GetComponent<UIEventTrigger>();
            if (trigger == null)
            {
                trigger = go.AddComponent<UIEventTrigger>();
            }
            EventDelegate onDragOver = new EventDelegate(delegate() { dragOver.Call(); });
            EventDelegate onDragOut = new EventDelegate(delegate() { dragOut.Call(); });
            trigger.onDragOver.Clear();
            trigger.onDragOver.Add(onDragOver);
            trigger.onDragOut.Clear();
            trigger.onDragOut.Add(onDragOut);
        }
    }

    public static void BindTapEvent(GameObject go, LuaFunction tap)
    {
        if (go != null)
        {
            UIEventTrigger trigger = go.GetComponent<UIEventTrigger>();
            if (trigger == null)
            {
                trigger = go.AddComponent<UIEventTrigger>();
            }
            // This uses the trigger's onClick list, which is separate from the listener field that
            // BindClickEvent assigns.
            EventDelegate onClciked = new EventDelegate(delegate() { tap.Call(); });
            trigger.onClick.Clear();
            trigger.onClick.Add(onClciked);
        }
    }

    public static void BindToggleChangeEvent(GameObject go, LuaFunction change)
    {
        // Objects without a UIToggle are skipped. Unlike the other binders nothing is cleared
        // first, so handlers from earlier calls stay bound; UIToggle.current is the toggle raising
        // the change, and its value is the new state.
        if (go != null)
        {
            UIToggle toggle = go.GetComponent<UIToggle>();
            if (toggle == null)
            {
                return;
            }
            EventDelegate onChange = new EventDelegate(delegate()
                {
                    bool isChecked = UIToggle.current.value;
                    change.Call(isChecked);
                });
            EventDelegate.Add(toggle.onChange, onChange);
        }
    }

    /// <summary>
    /// Codes outside 0-4 fall back to Left, not to the Automatic that 0 gives.
    /// </summary>
    public static NGUIText.Alignment GetAlignment(int type)
    {
        switch (type)
        {
            case 0:
                return NGUIText.Alignment.Automatic;
            case 1:
                return NGUIText.Alignment.Center;
            case 2:
                return NGUIText.Alignment.Left;
            case 3:
                return NGUIText.Alignment.Right;
            case 4:
                return NGUIText.Alignment.Justified;
            default:
                return NGUIText.Alignment.Left;
        }
    }

    /// <summary>
    /// Unknown codes give Simple, the same result as 0.
    /// </summary>
    public static UIBasicSprite.Type GetSpriteType(int type)
    {
        switch (type)
        {
            case 0:
                return UIBasicSprite.Type.Simple;
            case 1:
                return UIBasicSprite.Type.Sliced;
            case 2:
                return UIBasicSprite.Type.Advanced;
            case 3:
                return UIBasicSprite.Type.Filled;
            case 4:
                return UIBasicSprite.Type.Tiled;
            default:
                return UIBasicSprite.Type.Simple;
        }
    }

    /// <summary>
    /// Only six pivots can be reached this way; codes outside 0-5 give Center, like 0.
    /// </summary>
    public static UIWidget.Pivot GetPivot(int type)
    {
        switch (type)
        {
            case 0:
                return UIWidget.Pivot.Center;
            case 1:
                return UIWidget.Pivot.BottomLeft;
            case 2:
                return UIWidget.Pivot.BottomRight;
            case 3:
                return UIWidget.Pivot.TopLeft;
            case 4:
                return UIWidget.Pivot.TopRight;
            case 5:
                return UIWidget.Pivot.Left;
            default:
                return UIWidget.Pivot.Center;
        }
    }

    /// <summary>
    /// Only 1 selects clamping; every other code shrinks the content.
    /// </summary>
    public static UILabel.Overflow GetOverflow(int type)
    {
        switch (type)
        {
            case 0:
                return UILabel.Overflow.ShrinkContent;
            case 1:
                return UILabel.Overflow.ClampContent;
            default:
                return UILabel.Overflow.ShrinkContent;
        }
    }

    /// <summary>
    /// A panel's view size takes priority over a widget's local size. An object with neither
    /// reports zero, so the positioning helpers then place relative to the parent's centre.
    /// </summary>
    public static Vector2 GetParentSize(GameObject parent)
    {
        UIPanel panel = parent.GetComponent<UIPanel>();
        if (panel != null)
        {
            return panel.GetViewSize();
        }
        else
        {
            UIWidget widget = parent.GetComponent<UIWidget>();
            if (widget != null)
            {
                return widget.localSize;
            }
        }
        return Vector2.zero;
    }

    // 靠右
    public static void Right(GameObject parent, UIWidget widget, int y)
    {
        Vector2 size = widget.localSize;
        Vector2 parentSize = GetParentSize(parent);
        // Example: a widget 100 wide in a 400x300 parent with y=-20 gets x=-100+200=100 and
        // y=-20+150=130, so with a left-edge pivot it ends flush with the parent's right edge, and
        // y counts down from the top.
        widget.transform.localPosition = new Vector3(-size.x + parentSize.x / 2, y + parentSize.y / 2, 0);
    }


    // 居中
    public static void Center(GameObject parent, UIWidget widget, int y)
    {
        Vector2 size = widget.localSize;
        Vector2 parentSize = GetParentSize(parent);
        // Subtracting half the width puts the middle of a left-pivot widget on the parent's centre
        // line, while y is again counted from the parent's top edge.
        widget.transform.localPosition = new Vector3(-size.x / 2, y + parentSize.y / 2, 0);
    }

    // 居中
    public static void Center(GameObject parent, GameObject prefab, int y)
    {
        UIWidget widget = prefab.GetComponent<UIWidget>();

        // Unlike the widget overload, a prefab without a UIWidget is logged and left unmoved.
        if (null == widget)
        {
            Debug.LogWarning("The prefab widget does not exist");
            return;
        }

        Vector2 size = widget.localSize;
        Vector2 parentSize = GetParentSize(parent);
        // x is fixed at 0, and half the widget height is taken from the top-relative y; with a
        // centre pivot and y=0 the widget's top edge meets the parent's top edge.
        widget.transform.localPosition = new Vector3(0, y + parentSize.y / 2 - size.y / 2, 0);
    }
    //添加文本
    public static UILabel AddLabel(GameObject parent, int fontType, string text, float x = 0, float y = 0, int w = 0, int h = 0, int size = 20, float r = 0, float g = 0, float b = 0,
        int alignType = 0, int depth = 0, int isPanel = 0, int anchor = 0, int overflowMethod = 0)
    {
        // With isPanel equal to 1 the parent must carry a UIPanel, otherwise a UIWidget; if it
        // doesn't, null is returned before anything is created.
        if (parent == null)
        {
            return null;
        }

        UILabel lable = null;
        Vector2 parentSize = Vector2.zero;
        int parentDepth = 0;

        if (isPanel == 1)
        {
            UIPanel panel = parent.GetComponent<UIPanel>();
            if (panel == null)
            {
                Debug.LogWarning("parent not found panel");
                return null;
            }
            parentSize = panel.GetViewSize();
            parentDepth = panel.depth;
        }
        else
        {
            UIWidget widget = parent.GetComponent<UIWidget>();
            if (widget == null)
            {
                Debug.LogWarning("parent not found widget");
                return null;
            }
            parentSize = widget.localSize;
            parentDepth = widget.depth;
        }

        lable = NGUITools.AddWidget<UILabel>(parent);

        // fontType 0 loads the content font and any other value loads the title font.
        if (fontType == 0)
        {
            Font font = ResourceMgr.Load("UIFont/Content") as Font;
            lable.trueTypeFont = font;
        }
        else
        {
            Font font = ResourceMgr.Load("UIFont/Title") as Font;
            lable.trueTypeFont = font;
        }

        lable.pivot = GetPivot(anchor);
        lable.fontSize = size;

        // A width or height of zero falls back to the parent's size, which gives the text room to
        // lay out before it is measured.
        if (h == 0)
        {
            h = (int)parentSize.y;
        }

        if (w == 0)
        {
            w = (int)parentSize.x;
        }

        lable.SetDimensions(w, h);
        lable.overflowMethod = GetOverflow(overflowMethod);
        lable.alignment = GetAlignment(alignType);
        lable.color = new Color(r, g, b);
        lable.keepCrispWhenShrunk = UILabel.Crispness.Never;
        // Depth stacks on the parent's: a parent at depth 10 with depth=2 gives the label 13.
        lable.depth = parentDepth + 1 + depth;
        lable.text = text;

        // Once the text is set, the label shrinks or grows to its printed size rounded up, so the
        // first SetDimensions only bounds the layout; a printed 123.4 by 20.2 becomes 124 by 21.
        lable.SetDimensions((int)Math.Ceiling(lable.printedSize.x), (int)Math.Ceiling(lable.printedSize.y));
        // In a 400x300 parent, x=10 and y=-20 give the local position (-190, 130), because offsets
        // are measured from the parent's top-left corner.
        lable.transform.localPosition = new Vector3(x - parentSize.x / 2, y + parentSize.y / 2, 0);

        return lable;
    }

    //添加图片
    public static UISprite AddSprite(GameObject parent, string prefab, string resPath, float x = 0, float y = 0, int w = 100, int h = 100,
        int type = 0, int depth = 0, int isPanel = 0, int anchor = 0, float alpha = 1)
    {
        // The parent rules match AddLabel: a UIPanel when isPanel is 1, otherwise a UIWidget.
        if (parent == null)
        {
            return null;
        }

        Vector2 parentSize = Vector2.zero;
        int parentDepth = 0;

        if (isPanel == 1)
        {
            UIPanel panel = parent.GetComponent<UIPanel>();
            if (panel == null)
            {
                Debug.LogWarning("parent not found panel");
                return null;
            }
            parentSize = panel.GetViewSize();
            parentDepth = panel.depth;
        }
        else
        {
            UIWidget widget = parent.GetComponent<UIWidget>();
            if (widget == null)
            {
                Debug.LogWarning("parent not found widget");
                return null;
            }
            parentSize = widget.localSize;
            parentDepth = widget.depth;
        }

        // prefab names a GameObject under UILayout/UIAtlas that must carry a UISprite, and resPath
        // is then applied as the sprite name rather than loaded as a resource.
        String prefabStr = string.Format("UILayout/UIAtlas/{0}", prefab);
        GameObject go = (GameObject)ResourceMgr.Load(prefabStr);

        if (null == go)
        {
            Debug.LogWarning(string.Format("{0} load fail!",prefabStr));
            return null;
        }

        // The child is created before the UISprite check, so a prefab without one has its child
        // destroyed again.
        GameObject child = NGUITools.AddChild(parent, go);
        UISprite sprite = child.GetComponent<UISprite>();

        if (sprite == null)
        {
            Debug.LogWarning("uiSprite not found");
            GameObject.Destroy(child);
            return null;
        }

        sprite.pivot = GetPivot(anchor);
        // Unlike labels, sprites keep the size they are given, which defaults to 100x100.
        sprite.SetDimensions(w, h);
        sprite.spriteName = resPath;
        sprite.type = GetSpriteType(type);
        sprite.depth = parentDepth + 1 + depth;
        sprite.alpha = alpha;
        child.transform.localPosition = new Vector3(x - parentSize.x / 2, y + parentSize.y / 2, 0);

        return sprite;
    }

    //添加贴图
    public static UITexture AddTexture(GameObject parent, string iconName, float x = 0, float y = 0, int w = 100, int h = 100, int depth = 0,
        int isPanel = 0, int anchor = 0, float alpha = 1)
    {
        if (parent == null)
        {
            return null;
        }

        Vector2 parentSize = Vector2.zero;
        int parentDepth = 0;

        if (isPanel == 1)
        {
            UIPanel panel = parent.GetComponent<UIPanel>();
            if (panel == null)
            {
                Debug.LogWarning("parent not found panel");
                return null;
            }
            parentSize = panel.GetViewSize();
            parentDepth = panel.depth;
        }
        else
        {
            UIWidget widget = parent.GetComponent<UIWidget>();
            if (widget == null)
            {
                Debug.LogWarning("parent not found widget");
                return null;
            }
            parentSize = widget.localSize;
            parentDepth = widget.depth;
        }

        // Every texture is cloned from the single CommonTexture prefab, while iconName is a
        // separate resource path loaded and assigned as the main texture.
        GameObject go = (GameObject)ResourceMgr.Load("UILayout/UIAtlas/CommonTexture");
        GameObject child = NGUITools.AddChild(parent, go);
        UITexture texture = child.GetComponent<UITexture>();

        if (texture == null)
        {
            Debug.LogWarning("uiTexture not found");
            return null;
        }

        // The as cast leaves mainTexture null when the load fails or returns something other than
        // a Texture.
        texture.mainTexture = ResourceMgr.Load(iconName) as Texture;
        texture.pivot = GetPivot(anchor);
        texture.SetDimensions(w, h);
        texture.depth = parentDepth + 1 + depth;
        texture.alpha = alpha;
        child.transform.localPosition = new Vector3(x - parentSize.x / 2, y + parentSize.y / 2, 0);

        return texture;
    }

    //添加预设
    public static GameObject AddPrefab(GameObject parent, string prefabName, int x, int y, int w, int h, int isPanel)
    {
        GameObject prefab = (GameObject)ResourceMgr.Load(prefabName);
        if (prefab == null)
        {
            Debug.Log("Can't find prefab = " + prefabName);
            return null;
        }
        // The child is instantiated before the parent component check, so an early return there
        // destroys it again.
        GameObject go = NGUITools.AddChild(parent, prefab);
        Vector2 parentSize = Vector2.zero;

        if (isPanel == 1)
        {
            UIPanel panel = parent.GetComponent<UIPanel>();
            if (panel == null)
            {
                Debug.LogWarning("parent not found panel");
                GameObject.Destroy(go);
                return null;
            }
            parentSize = panel.GetViewSize();
        }
        else
        {
            UIWidget widget = parent.GetComponent<UIWidget>();
            if (widget == null)
            {
                Debug.LogWarning("parent not found widget");
                GameObject.Destroy(go);
                return null;
            }
            parentSize = widget.localSize;
        }

        // Here x and y address the prefab's top-left corner, so half of w and h is added to reach
        // its centre, with integer division dropping odd halves. In a 400x300 parent, x=10, y=-20,
        // w=100, h=50 gives (10+50-200, -20-25+150) = (-140, 105); w and h affect only placement,
        // not size.
        go.transform.localPosition = new Vector3(x + w / 2 - parentSize.x / 2, y - h / 2 + parentSize.y / 2, 0);

        return go;
    }

    private static bool IsSystemUIObj(GameObject obj)
    {
        // A system object has a name longer than two characters that starts with an underscore and
        // has no lowercase letters, such as "_HUD"; ClearAllLogicUI leaves these in place.
        if (obj.name.Length > 2 && obj.name[0] == '_')
        {
            string strUpper = obj.name.ToUpper();
            if (strUpper == obj.name)
                return true;
        }
        return false;
    }

    public static void ClearAllLogicUI()
    {
        // The _ROOT/_UI_ROOT object must exist, since its transform is read straight away.
        var ui_root = GameObject.Find("_ROOT/_UI_ROOT");
        int num = ui_root.transform.childCount;
        // Children are visited from last to first, and each one that is not a system object is
        // destroyed, which Unity carries out at the end of the frame.
        for (int i = num - 1; i >= 0; i--)
        {
            if (ui_root.transform == null)
            {
                continue;
            }
            GameObject go = ui_root.transform.GetChild(i).gameObject;
            if (go == null)
                continue;
            if (IsSystemUIObj(go))
                continue;
            UnityEngine.Object.Destroy(go);
        }
    }

    public static void SetUICameraVisible(bool visible)
    {
        // The camera that renders the UI layer is looked up; when none exists the call does
        // nothing, and disabling it hides the UI without destroying anything.
        Camera cam = NGUITools.FindCameraForLayer((int)LAYER_ID.UI);
        if (cam == null)
        {
            return;
        }
        cam.enabled = visible;
    }
}
