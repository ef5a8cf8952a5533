/*
 * Keeps one scene-wide manager that places UI pointer objects under itself and hands each one its
 * target through GameObjectPointer.PointObject. Callers use the static PointerObject overloads,
 * which return null when no instance exists. One overload instantiates a loaded prefab, and the
 * other adopts an object the caller already created. The pointers are destroyed along with the
 * manager's other children when BattleOver or GameShutdown is raised.
 */
using UnityEngine;

public class GameObjectPointerMgr : MonoBehaviourX
{
    /// <summary>
    /// The constructor, not Awake, records the instance, so Ins refers to whichever manager was
    /// constructed last.
    /// </summary>
    GameObjectPointerMgr()
    {
        instance = this;
    }

    private static GameObjectPointerMgr instance = null;
    public static GameObjectPointerMgr Ins
    {
        get
        {
            return instance;
        }
    }

    void Start()
    {
        scope.Listen("BattleOver", OnBattleOver);
        scope.Listen("GameShutdown", OnBattleOver);
    }

    void OnBattleOver(object[] args)
    {
        GameObjectHelper.DestroyAllChildGameObject(this.gameObject);
    }

    private GameObject _PointerObject(GameObject targetObject, string resourceName, float offsetX, float offsetY)
    {
        GameObject pointerObject = ResourceMgr.Load(resourceName) as GameObject;
        // The prefab is checked for a GameObjectPointer before instantiating, so no unusable copy
        // is ever created.
        if (null == pointerObject || null == pointerObject.GetComponent<GameObjectPointer>())
        {
            Debug.LogError(resourceName + " without GameObjectPointer!");
            return null;
        }

        GameObject obj = GameObject.Instantiate(pointerObject) as GameObject;
        // Parenting under the manager lets OnBattleOver destroy the pointer together with the
        // manager's other children. Layer and unit scale are set after reparenting.
        obj.transform.parent = transform;
        obj.layer = (int)LAYER_ID.UI;
        obj.transform.localScale = Vector3.one;

        GameObjectPointer pointer = obj.GetComponent<GameObjectPointer>();
        pointer.PointObject(targetObject, offsetX, offsetY);
        return obj;
    }


    /// <summary>
    /// Uses the caller's object instead of instantiating one, so that object is moved under the
    /// manager and is destroyed with it when the battle ends.
    /// </summary>
    private GameObject _PointerObject(GameObject targetObject, GameObject pointerObject, float offsetX, float offsetY)
    {
        GameObjectPointer pointer = pointerObject.GetComponent<GameObjectPointer>();
        if (null == pointer)
        {
            Debug.LogError("pointerObject without GameObjectPointer!");
            return null;
        }

        pointerObject.transform.parent = transform;
        pointerObject.layer = (int)LAYER_ID.UI;
        pointerObject.transform.localScale = Vector3.one;

        pointer.PointObject(targetObject, offsetX, offsetY);
        return pointerObject;
    }


    public static GameObject PointerObject(GameObject targetObject, string resourceName, float offsetX, float offsetY)
    {
        if (instance)
        {
            return instance._PointerObject(targetObject, resourceName, offsetX, offsetY);
        }
        else
        {
            return null;
        }
    }


    public static GameObject PointerObject(GameObject targetObject, GameObject pointerObject, float offsetX, float offsetY)
    {
        if (instance)
        {
            return instance._PointerObject(targetObject, pointerObject, offsetX, offsetY);
        }
        else
        {
            return null;
        }
    }

}
