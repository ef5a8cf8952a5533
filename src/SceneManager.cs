/*
 * Drives the battle scene: it switches the scene camera and audio listener on Enter and Leave,
 * plays camera clips, applies graphics quality and handles "shade" moments. BeginShade and
 * EndShade are reference-counted by frozenCount. The first BeginShade freezes actor logic, actor
 * bodies and effects that are not on the Shade layer, and tells the effect, jump and loot
 * managers. The matching last EndShade undoes all of this. Frozen effects get per-material copies
 * with the _FROZEN keyword, cached in two maps that Leave empties and destroys.
 */
using UnityEngine;
using System.Collections.Generic;

public class SceneManager : MonoBehaviourX
{
    public ShadeControl shadeControl;
    public GameObject sceneCamera;
    public GameObject cameraGroup;
    /// <summary>
    /// Speed given to frozen animators and particle systems; their earlier speeds are kept on a
    /// SpellFrozenState so they can be restored.
    /// </summary>
    private const float STOP_SPEED_RATE = 0.0001f;

    /// <summary>
    /// Counts BeginShade calls not yet matched by EndShade; freezing happens only on the change
    /// from 0 to 1, and unfreezing when it drops back to 0.
    /// </summary>
    private int frozenCount = 0;

    /// <summary>
    /// Maps an original shared material to its frozen copy, while the next map goes from copy back
    /// to original; CreateFrozenMaterial fills both together.
    /// </summary>
    private Dictionary<Material, Material> shadedMaterialsMap = new Dictionary<Material, Material>();
    private Dictionary<Material, Material> animatedMaterialsMap = new Dictionary<Material, Material>();

    public static SceneManager Ins
    {
        get
        {
            return instance;
        }
    }

    private static SceneManager instance = null;
    private ShadeManager shadeMgr = new ShadeManager();

    private SceneManager()
    {
        instance = this;
    }

    void Start()
    {
        scope.Listen("ActorZoomInOut", OnActorZoomInOut);

        // Default level
        SetGfxQualityLevel(1);
    }

    public void OnActorZoomInOut(params object[] args)
    {
        // The id arrives boxed as a double, so it is unboxed as double before the int cast; 7.0
        // becomes 7.
        int actorId = (int)((double)args[0]);
        bool zoomIn = (bool)(args[1]);
        GameObject actor = ActorManager.Ins.GetActor(actorId);

        if (null == actor)
        {
            return;
        }

        ActorControl actorCtrl = actor.GetComponent<ActorControl>();

        if (null == actorCtrl)
        {
            return;
        }

        actorCtrl.ZoomInOut(zoomIn);
    }

    /// <summary>
    /// Hands audio from the UI listener to the scene camera's listener and activates the camera
    /// before firing "PrepareSceneCamera".
    /// </summary>
    public void Enter()
    {
        RenderSettings.ambientLight = Color.black;
        AudioListener listener = sceneCamera.GetComponent<AudioListener>();

        if (null != listener)
        {
            listener.enabled = true;
        }

        UIAudioCenter.SetListenerEnable(false);

        sceneCamera.SetActive(true);
        Eventer.Fire("PrepareSceneCamera");
    }

    /// <summary>
    /// Reverses Enter, resets the shade manager, destroys the frozen material copies and forces
    /// frozenCount back to 0 without unfreezing anything.
    /// </summary>
    public void Leave()
    {
        sceneCamera.SetActive(false);
        UIAudioCenter.SetListenerEnable(true);

        AudioListener listener = sceneCamera.GetComponent<AudioListener>();
        if (null != listener)
        {
            listener.enabled = false;
        }
        shadeMgr.Reset(shadeControl);

        // 释放shade的材料
        foreach (var m in shadedMaterialsMap.Values)
        {
            DestroyImmediate(m);
        }
        shadedMaterialsMap.Clear();
        animatedMaterialsMap.Clear();

        frozenCount = 0;
    }

    /// <summary>
    /// Uses the legacy Animation component on cameraGroup; returns false for an unknown clip,
    /// otherwise the result of Play.
    /// </summary>
    public bool PlayCameraAnimation(string clipName)
    {
        Animation ani = cameraGroup.animation;
        AnimationClip clip = ani.GetClip(clipName);

        if (null == clip)
        {
            return false;
        }

        ani.clip = clip;
        return ani.Play();
    }

    /// <summary>
    /// The front actor's logic and body are unfrozen before shading starts; an unknown id returns
    /// before frozenCount changes. _beginFrozen passes over only objects on the Shade layer.
    /// </summary>
    public void BeginShade(int frontId)
    {
        GameObject targetObj = ActorManager.Ins.GetActor(frontId);

        if (targetObj == null)
        {
            return;
        }

        _toggleActorLogic(targetObj, false);

        GameObject targetBody = GameObjectHelper.FindChildByName(targetObj, "BODY", true);

        if (null != targetBody)
        {
            _toggleActorBody(targetBody, false);
        }

        shadeMgr.BeginShade(targetObj, shadeControl);

        if (0 == frozenCount)
        {
            _beginFrozen();
        }
        ++frozenCount;
    }

    public void BringFrontActor(int frontId)
    {
        GameObject targetObj = ActorManager.Ins.GetActor(frontId);

        if (targetObj == null)
        {
            return;
        }

        shadeMgr.BringFront(targetObj);
    }

    /// <summary>
    /// Freezes one actor's logic and body and hands it to the shade manager, whatever the current
    /// frozenCount.
    /// </summary>
    public void ShadeActor(int actorId)
    {
        GameObject targetObj = ActorManager.Ins.GetActor(actorId);

        if (targetObj == null)
        {
            return;
        }

        _toggleActorLogic(targetObj, true);

        GameObject targetBody = GameObjectHelper.FindChildByName(targetObj, "BODY", true);

        if (null != targetBody)
        {
            _toggleActorBody(targetBody, true);
        }

        shadeMgr.ShadeActor(targetObj);
    }

    /// <summary>
    /// The count never goes below zero, so every EndShade made at zero or one unfreezes everything
    /// and ends the shade.
    /// </summary>
    public void EndShade()
    {
        --frozenCount;
        if (0 >= frozenCount)
        {
            frozenCount = 0;
            _endFrozen();
        }

        shadeMgr.EndShade(shadeControl);
    }

    /// <summary>
    /// A SpellFrozenState marks a frozen body and keeps its earlier animator speed. Freezing an
    /// already marked body leaves the saved speed alone. Unfreezing an unmarked body sets its
    /// animator speed to 1.
    /// </summary>
    void _toggleActorBody(GameObject obj, bool stop)
    {
        SpellFrozenState frozen = obj.GetComponent<SpellFrozenState>();

        if (stop)
        {
            if (null == frozen)
            {
                frozen = obj.AddComponent<SpellFrozenState>();
                Animator anim = obj.GetComponent<Animator>();

                if (null != anim)
                {
                    frozen.animatorSpeed = anim.speed;
                    anim.speed = STOP_SPEED_RATE;
                }
            }
        }
        else if (null != frozen)
        {
            Animator anim = obj.GetComponent<Animator>();

            if (null != anim)
            {
                anim.speed = frozen.animatorSpeed;
            }

            GameObject.Destroy(frozen);
        }
        else
        {
            Animator anim = obj.GetComponent<Animator>();

            if (null != anim)
            {
                anim.speed = 1;
            }
        }
    }

    /// <summary>
    /// Toggles the show-time freeze that JumpMgr's tasks check through IsFrozenByShowTime.
    /// </summary>
    void _toggleActorLogic(GameObject obj, bool stop)
    {
        if (stop)
        {
            ActorControl ac = obj.GetComponent<ActorControl>();
            if(ac != null)
            {
                ac.SetFrozenByShowTime(true);
            }
            
        }
        else
        {
            ActorControl ac = obj.GetComponent<ActorControl>();
            if (ac != null)
            {
                ac.SetFrozenByShowTime(false);
            }            
        }
    }

    // 根据shared材料创建被禁用的材料
    Material CreateFrozenMaterial(Material sharedMaterial)
    {
        Material material;

        if (shadedMaterialsMap.TryGetValue(sharedMaterial, out material))
        {
            return material;
        }

        material = new Material(sharedMaterial);

        if (material.HasProperty("_FrozenTime"))
        {
            Vector4 vec4 = new Vector4(Time.time / 20, Time.time, Time.time * 2, Time.time * 3);
            material.SetVector("_FrozenTime", vec4);
            material.EnableKeyword("_FROZEN");
        }

        shadedMaterialsMap.Add(sharedMaterial, material);
        animatedMaterialsMap.Add(material, sharedMaterial);

        return material;
    }

    /// <summary>
    /// An effect that already has a SpellFrozenState is left unchanged, so freezing it twice keeps
    /// the first saved speeds.
    /// </summary>
    void _stopEffect(GameObject obj)
    {
        SpellFrozenState frozen = obj.GetComponent<SpellFrozenState>();

        if (null == frozen)
        {
            frozen = obj.AddComponent<SpellFrozenState>();

            foreach (ParticleSystem particle in obj.GetComponentsInChildren<ParticleSystem>())
            {
                frozen.particleSpeed = particle.playbackSpeed;      // 记录播放比例
                particle.playbackSpeed = STOP_SPEED_RATE;
            }

            Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
            foreach (var render in renderers)
            {
                // Only renderers whose shared material has _FrozenTime are swapped to the frozen
                // copy; assigning sharedMaterial changes the renderer without creating a
                // per-renderer instance.
                var originMaterial = render.sharedMaterial;
                if (null != originMaterial && originMaterial.HasProperty("_FrozenTime"))
                {
                    Material material = CreateFrozenMaterial(originMaterial);
                    if (null != material)
                        render.sharedMaterial = material;
                }
            }

            foreach (Animator animator in obj.GetComponentsInChildren<Animator>())
            {
                frozen.animatorSpeed = animator.speed;
                animator.speed = STOP_SPEED_RATE;
            }
        }
    }

    /// <summary>
    /// Without a SpellFrozenState, particles and animators are set to speed 1.
    /// </summary>
    void _restoreEffect(GameObject obj)
    {
        SpellFrozenState frozen = obj.GetComponent<SpellFrozenState>();

        float animSpd = 1.0f;
        float partSpd = 1.0f;

        if (null != frozen)
        {
            animSpd = frozen.animatorSpeed;
            partSpd = frozen.particleSpeed;

            GameObject.Destroy(frozen);
        }

        foreach (ParticleSystem particle in obj.GetComponentsInChildren<ParticleSystem>())
        {
            particle.playbackSpeed = partSpd;
        }

        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (var render in renderers)
        {
            // 只用sharedMaterial，不然Unity会自动创建新材料
            var sharedMaterial = render.sharedMaterial;
            Material originMaterial;
            // Maps the frozen copy back to the original. Renderers that were never swapped, or
            // have no material, are not found and are left untouched.
            if (null != sharedMaterial && animatedMaterialsMap.TryGetValue(sharedMaterial, out originMaterial))
            {
                render.sharedMaterial = originMaterial;
            }
        }

        foreach (Animator animator in obj.GetComponentsInChildren<Animator>())
        {
            animator.speed = animSpd;
        }
    }

    void _beginFrozen()
    {
        // FindGameObjectsWithTag returns active objects only, so inactive actors and effects are
        // not frozen.
        GameObject[] actorLogicArr = GameObject.FindGameObjectsWithTag("ActorLogic");

        foreach (GameObject logicObj in actorLogicArr)
        {
            if (logicObj.layer == (int)LAYER_ID.Shade)
            {
                // Shade的单位不需要停止表演
                continue;
            }
            _toggleActorLogic(logicObj, true);
        }

        GameObject[] actorBodyArr = GameObject.FindGameObjectsWithTag("ActorBody");

        foreach (GameObject bodyObj in actorBodyArr)
        {
            if (bodyObj.layer == (int)LAYER_ID.Shade)
            {
                // Shade的单位不需要停止表演
                continue;
            }
            _toggleActorBody(bodyObj, true);
        }

        GameObject[] effectArr = GameObject.FindGameObjectsWithTag("EffectObject");

        foreach (GameObject effObj in effectArr)
        {
            if (!effObj.activeSelf || effObj.layer == (int)LAYER_ID.Shade)
            {
                continue;
            }
            _stopEffect(effObj);
        }

        // FxManager does nothing with true; JumpMgr's flag makes its tasks pause for frozen
        // actors.
        FxManager.Ins.SetShaded(true);
        EntityEffectManager.Ins.SetShaded(true);

        JumpMgr.Ins.SetShaded(true);
        LootDropMgr.Ins.SetShaded(true);
    }

    /// <summary>
    /// Unlike _beginFrozen there is no Shade-layer filter, so shaded actors are released as well.
    /// </summary>
    void _endFrozen()
    {
        GameObject[] actorLogicArr = GameObject.FindGameObjectsWithTag("ActorLogic");

        foreach (GameObject logicObj in actorLogicArr)
        {
            _toggleActorLogic(logicObj, false);
        }

        GameObject[] actorBodyArr = GameObject.FindGameObjectsWithTag("ActorBody");

        foreach (GameObject bodyObj in actorBodyArr)
        {
            _toggleActorBody(bodyObj, false);
        }
        GameObject[] effectArr = GameObject.FindGameObjectsWithTag("EffectObject");

        foreach (GameObject effObj in effectArr)
        {
            if (!effObj.activeSelf)
            {
                continue;
            }

            _restoreEffect(effObj);
        }

        FxManager.Ins.SetShaded(false);
        EntityEffectManager.Ins.SetShaded(false);

        JumpMgr.Ins.SetShaded(false);
        LootDropMgr.Ins.SetShaded(false);
    }

    public void SetGfxQualityLevel(int lv)
    {
        GfxSetting.SetQualityLevel(lv);

        // The camera's culling mask is taken from GfxSetting after the new quality level is
        // applied.
        var cam = sceneCamera.GetComponent<Camera>();
        if (null != cam)
            cam.cullingMask = GfxSetting.cullingMask;
    }

    public int GetGfxQualityLevel()
    {
        return GfxSetting.fxQualityLevel;
    }
}
