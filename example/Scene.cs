// The host's scene: the objects and managers the game's scripts expect, built in code (no scene files here).
using UnityEngine;

public static class Scene
{
    public const int UI_LAYER = 8;

    // Builds the scene and returns _ROOT (kept across levels by SingletonStableProperty). Awake runs as each
    // component is added; Start on the first frame. Application.persistentDataPath must be set before.
    public static GameObject Build()
    {
        GameObject root = new GameObject("_ROOT");
        root.AddComponent<SingletonStableProperty>();

        // UI: scaled like NGUI's UI root, so one local unit is one pixel for the orthographic UI camera.
        // Children keep their objects on ClearAllLogicUI because their names are '_' and capitals.
        GameObject uiRoot = Child(root, "_UI_ROOT", UI_LAYER);
        float uiScale = 2f / Screen.height;
        uiRoot.transform.localScale = new Vector3(uiScale, uiScale, uiScale);
        GameObject uiCamObj = Child(uiRoot, "_UI_CAMERA", UI_LAYER);
        Camera uiCam = uiCamObj.AddComponent<Camera>();
        uiCam.orthographicSize = 1f;
        uiCam.nearClipPlane = -10f;
        uiCam.depth = 1f;
        uiCam.cullingMask = 1 << UI_LAYER;
        uiCamObj.AddComponent<UICamera>();
        Child(uiRoot, "_HANDLE_MASK_PANEL", UI_LAYER).AddComponent<UIPanel>();
        Child(uiRoot, "_BLOOD_MANAGER", UI_LAYER).AddComponent<BloodManager>();
        Child(uiRoot, "_NUM_UP_MANAGER", UI_LAYER).AddComponent<NumUpManager>();
        Child(uiRoot, "_OBJECT_TWEEN_MANAGER", UI_LAYER).AddComponent<ObjectTweenManager>();
        Child(uiRoot, "_POINTER_MANAGER", UI_LAYER).AddComponent<GameObjectPointerMgr>();
        GameObject audio = Child(uiRoot, "_UI_AUDIO_CENTER", UI_LAYER);
        audio.AddComponent<AudioListener>();
        audio.AddComponent<AudioSource>();
        audio.AddComponent<UIAudioCenter>();

        // Start-up, patching, crash report, text measuring; the SDK answers _ROOT/_MANAGER/_SDK_MANAGER.
        GameObject manager = Child(root, "_MANAGER", 0);
        manager.AddComponent<GameManager>();
        manager.AddComponent<DownloadManager>();
        manager.AddComponent<AutoPatchServer>();
        manager.AddComponent<AutoPatchUI>();
        manager.AddComponent<BugReport>();
        manager.AddComponent<LabelHelper>();
        Child(manager, "_SDK_MANAGER", 0).AddComponent<SDKReceiver_Android_Ralroro>();

        // Battle: the scene camera (the main camera) in its animated group, the shade overlay, the managers.
        GameObject battle = Child(root, "_BATTLE", 0);
        GameObject cameraGroup = Child(battle, "CameraGroup", 0);
        cameraGroup.AddComponent<Animation>();
        GameObject sceneCamObj = Child(cameraGroup, "SceneCamera", 0);
        sceneCamObj.tag = "MainCamera";
        sceneCamObj.transform.localPosition = new Vector3(0f, 10f, -10f);
        sceneCamObj.transform.localRotation = Quaternion.Euler(45f, 0f, 0f);
        Camera sceneCam = sceneCamObj.AddComponent<Camera>();
        sceneCam.cullingMask = ~(1 << UI_LAYER);
        sceneCamObj.AddComponent<AudioListener>().enabled = false;
        GameObject shade = Child(sceneCamObj, "Shade", 0);
        ShadeControl shadeControl = shade.AddComponent<ShadeControl>();
        shade.SetActive(false);

        Child(battle, "SpellManager", 0).AddComponent<SpellManager>();
        Child(battle, "FxManager", 0).AddComponent<FxManager>();
        Child(battle, "EntityEffectManager", 0).AddComponent<EntityEffectManager>();
        Child(battle, "JumpMgr", 0).AddComponent<JumpMgr>();
        // The logic roots are prefab assets (not in the scene): each actor and loot is a copy of one.
        Child(battle, "ActorManager", 0).AddComponent<ActorManager>().logicRoot = Resources.Load("Logic/ActorRoot") as GameObject;
        Child(battle, "LootDropMgr", 0).AddComponent<LootDropMgr>().logicRoot = Resources.Load("Logic/LootRoot") as GameObject;
        SceneManager sceneManager = Child(battle, "SceneManager", 0).AddComponent<SceneManager>();
        sceneManager.sceneCamera = sceneCamObj;
        sceneManager.cameraGroup = cameraGroup;
        sceneManager.shadeControl = shadeControl;
        return root;
    }

    static GameObject Child(GameObject parent, string name, int layer)
    {
        GameObject go = new GameObject(name);
        go.layer = layer;
        go.transform.parent = parent.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
        return go;
    }
}
