/*
 * Turns the object by the rotate Euler angles every frame, about its local axes, so speed follows
 * frame rate.
 */
using UnityEngine;

public class SimpleAnimationRotate : MonoBehaviour
{
    public Vector3 rotate = new Vector3();

    // Update is called once per frame
    void Update()
    {
        transform.rotation = transform.rotation * Quaternion.Euler(rotate);
    }
}
