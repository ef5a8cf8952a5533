/*
 * Copies alterCamera into each LookRotation below this object. It does so only when the child
 * count or the first child has changed since the last copy, which avoids a search every frame.
 * Replacing a later child while both of these stay the same triggers no copy.
 */
using UnityEngine;

public class LookRotationCameraAlter : MonoBehaviour
{
    public Camera alterCamera;
    private int lastChildCount = 0;
    private Transform lastFirstChild = null;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        int childCount = transform.childCount;
        if (childCount > 0)
        {
           if (childCount != lastChildCount || transform.GetChild(0) != lastFirstChild)
            {
                lastChildCount = childCount;
                lastFirstChild = transform.GetChild(0);
                foreach (LookRotation lt in GetComponentsInChildren<LookRotation>())
                {
                    lt.alterCamera = alterCamera;
                }
            }
        }
    }

}
