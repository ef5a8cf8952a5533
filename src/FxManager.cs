/*
 * Spawns spell effects from prefabs and tracks every instance it returns. PlayFx loads the prefab,
 * may drop it under load, instantiates it, tags it "EffectObject", picks a layer, parents and
 * scales it, applies a speed factor and records it. Remove destroys one tracked effect, and Clear
 * destroys all of them on "BattleOver" or "GameShutdown". SceneManager calls SetShaded, which only
 * acts when shading ends. The singleton reference is set in the constructor, so Ins is null until
 * an instance exists.
 */
using UnityEngine;
using System.Collections.Generic;

public class FxManager : MonoBehaviourX
{
// Singleton Process
    private static FxManager instance = null;
    /// <summary>
    /// Effects returned by PlayFx; entries become null once the object is destroyed elsewhere, and
    /// PlayFx prunes those before counting.
    /// </summary>
    private List<GameObject> fxObjects = new List<GameObject>();

    /// <summary>
    /// Load-shedding thresholds: more than MaxFxSize live effects while fps is below MiniFpsSize.
    /// </summary>
    public static int MaxFxSize = 50;
    public static int MiniFpsSize = 20;

    public static FxManager Ins
    {
        get
        {
            return instance;
        }
    }

    private FxManager()
    {
        instance = this;
    }

    void Start()
    {
        scope.Listen("BattleOver", Clear);
        scope.Listen("GameShutdown", Clear);
    }

    /// <summary>
    /// Only the false case does work: every tracked effect still alive is moved to the Default
    /// layer. Passing true changes nothing here.
    /// </summary>
    public void SetShaded(bool shaded)
    {
        if (!shaded)
        {
            for (int i = fxObjects.Count - 1; i >= 0; i--)
            {
                GameObject effObj = fxObjects[i];

                if (effObj != null)
                {
                    GameObjectHelper.ChangeFxLayer(effObj, (int)LAYER_ID.Default);
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when the effect is in the tracked list; it is then destroyed and its entry
    /// removed. An untracked object is neither destroyed nor touched.
    /// </summary>
    public bool Remove(GameObject effect)
    {
        if (null == effect)
        {
            return false;
        }

        for (int i = fxObjects.Count - 1; i >= 0; i--)
        {
            GameObject effObj = fxObjects[i];

            if (effect == effObj)
            {
                GameObject.Destroy(effObj);
                fxObjects.RemoveAt(i);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns null when the target is null, the resource name is empty, the prefab cannot be
    /// loaded, or the effect is shed under load; otherwise returns the active, tracked instance.
    /// </summary>
    public GameObject PlayFx(GameObject caster, GameObject targetObject, string resource, string attachPoint, int attachType, float mixedFxScale, float bodyScale, bool useScale, float externalScale, float spdFactor)
    {
        if (null == (targetObject))
        {
            Debug.LogWarning("null for PlayFx");
            return null;
        }

        if (resource.Length == 0)
        {
            Debug.LogError("resource is empty for PlayFx");
            return null;
        }

        GameObject resObj = ResourceMgr.Load(resource) as GameObject;

        if (resObj == null)
        {
            Debug.LogWarning("FX Resource:" + resource + " NOT EXIST! (to " + targetObject.name + ")");
            return null;
        }

        // Load shedding: when fps is under MiniFpsSize and more than MaxFxSize effects are
        // alive, untagged effect prefabs are dropped. Tagged prefabs always play. Effects that
        // destroyed themselves are dropped from the list first.
        fxObjects.RemoveAll(fx => fx == null);
        if ((long)GameManager.fps < MiniFpsSize && fxObjects.Count > MaxFxSize && resObj.tag == "Untagged")
        {
            return null;
        }

        GameObject bindObject = targetObject;

        // The attach point is searched recursively under the target; if it is not found the effect
        // binds to the target itself.
        if (attachPoint.Length > 0)
        {
            GameObject boneObj = GameObjectHelper.FindChildByName(targetObject, attachPoint, true);

            if (boneObj != null)
                bindObject = boneObj;
        }

        GameObject resultObj = GameObject.Instantiate(resObj) as GameObject;
        resultObj.tag = "EffectObject";

        // Layer choice: the target's layer if it is not Default, else the caster's layer if a
        // caster is given, else the prefab's own layer.
        if (targetObject.layer != (int)LAYER_ID.Default)
        {
            GameObjectHelper.ChangeFxLayer(resultObj, targetObject.layer);
        }
        else if (null != caster)
        {
            GameObjectHelper.ChangeFxLayer(resultObj, caster.layer);
        }

        // SEAT_BODY keeps the effect parented to the bone so it follows it; any other type parents
        // it to the SpellManager object and copies the bone's world pose once.
        if (attachType == SpellEffectAttachType.SEAT_BODY)
        {
            resultObj.transform.parent = bindObject.transform;
            resultObj.transform.localPosition = Vector3.zero;
            resultObj.transform.localRotation = Quaternion.identity;
        }
        else
        {
            resultObj.transform.parent = SpellManager.Ins.gameObject.transform;
            resultObj.transform.position = bindObject.transform.position;
            resultObj.transform.rotation = bindObject.transform.rotation;
        }

        // Example: useScale true, mixedFxScale 2, externalScale 1.5 gives 3; with useScale false,
        // bodyScale 0.8 and externalScale 1.5 give 1.2.
        float finalScale = useScale ? mixedFxScale * externalScale : bodyScale * externalScale;
        GameObjectHelper.SetParticleScale(resultObj, finalScale);

        if (attachType == SpellEffectAttachType.SEAT_SCENE)
        {
            // SEAT_SCENE writes finalScale directly into localScale, without dividing by the
            // parent's world scale.
            resultObj.transform.localScale = new Vector3(finalScale, finalScale, finalScale);
        }
        else
        {
            // Divides by the parent's world scale (the bone, or the spell root) so the effect's
            // world size equals finalScale. Example: finalScale 3 under a bone with lossyScale.x
            // 1.5 gives localScale 2. Only x is read, so non-uniform parents are not compensated
            // per axis.
            float parentScale = resultObj.transform.parent.lossyScale.x;
            float actualScale = finalScale / parentScale;
            resultObj.transform.localScale = new Vector3(actualScale, actualScale, actualScale);
        }

        // A factor of exactly 1 skips the work; otherwise every Animator in the hierarchy and the
        // particle systems get the factor.
        if (spdFactor != 1.0f)
        {
            SetAnimatorObjectSpd(resultObj, spdFactor);
            GameObjectHelper.SetParticleSpeed(resultObj, spdFactor);
        }

        resultObj.SetActive(true);

        fxObjects.Add(resultObj);

        return resultObj;
    }

    /// <summary>
    /// The params signature lets Clear be registered directly as an event listener; the arguments
    /// are ignored.
    /// </summary>
    private void Clear(params object[] args)
    {
        for (int i = fxObjects.Count - 1; i >= 0; i--)
        {
            GameObject effObj = fxObjects[i];

            if (null != effObj)
            {
                GameObject.Destroy(effObj);
            }
        }

        fxObjects.Clear();
    }

    /// <summary>
    /// Walks the hierarchy depth-first and sets each Animator's speed to spdFactor.
    /// </summary>
    static void SetAnimatorObjectSpd(GameObject obj, float spdFactor)
    {
        Animator anim = obj.GetComponent<Animator>();

        if (anim != null)
        {
            anim.speed = 1.0f * spdFactor;
        }

        int cc = obj.transform.childCount;
        for (int i = 0; i < cc; i++)
        {
            SetAnimatorObjectSpd(obj.transform.GetChild(i).gameObject, spdFactor);
        }
    }
}
