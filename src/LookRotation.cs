/*
 * Turns this object every frame toward alterCamera, or Camera.main when that is unset, optionally
 * flattening the target on one axis.
 */
using UnityEngine;

public class LookRotation : MonoBehaviour
{
	public Camera alterCamera;
	bool lockX;
	bool lockY;
	public Vector3 lockAxis = Vector3.zero;

	void Awake()
	{
		// Components above 0.5 count as set, so (1,0,0) sets lockX only.
		lockX = lockAxis.x > 0.5f;
		lockY = lockAxis.y > 0.5f;
		Update();
	}

	// Update is called once per frame
	void Update () 
	{
		Camera cam = null != alterCamera ? alterCamera : Camera.main;
		if (null != cam)
		{
			Vector3 lookAt = cam.transform.position;
			Vector3 currentPos = transform.position;
			if (lockX)
			{
				lookAt.y = currentPos.y;
			}
			if (lockY)
			{
				lookAt.x = currentPos.x;
			}
			transform.LookAt(lookAt);
		}
	}
}
