/*
 * Runs at start in the editor as well as in play, clearing this object's children and placing one
 * fresh copy of the prefab under it.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIPrefabTemplate : MonoBehaviour
{
    public GameObject prefabObj;

    void AddPrefab()
    {
        if (prefabObj != null)
        {
            GameObject tempPrefab = GameObject.Instantiate(prefabObj) as GameObject;
            tempPrefab.transform.parent = gameObject.transform;
            tempPrefab.layer = gameObject.layer;
            // Setting the parent keeps the copy's world pose, so its local transform is reset
            // afterwards to unit scale, the parent's origin and no rotation.
            tempPrefab.transform.localScale = Vector3.one; 
            tempPrefab.transform.localPosition = Vector3.zero;
            tempPrefab.transform.localRotation = Quaternion.identity;
        }
    }
    
    // Use this for initialization
    void Start()
    {
        GameObjectHelper.DestroyAllChildGameObject(gameObject);
        AddPrefab();
    }


}
