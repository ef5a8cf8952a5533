/*
 * Turns the main camera to a requested yaw over several frames. An event stores the start and
 * target rotations and enables the component, and Update blends between them, disabling itself at
 * the end.
 */
using UnityEngine;

public class SceneCameraRotation : MonoBehaviourX 
{
	private Quaternion sourceAngle = new Quaternion();
	private Quaternion targetAngle = new Quaternion();
	private float leap = 0.0f;
	private float speed = 0.1f;

	void Awake()
	{
		scope.Listen("RotateSceneCamera", (args) =>
		{
			if (Camera.main == null)
			{
				return;
			}
			// Arguments arrive as doubles: [0] is the target yaw, [1] the blend step per frame,
			// clamped to 0.0001..1; for example, 0.1 takes about ten frames.
			float yaw = (float)(double)args[0];
			speed = (float)(double)args[1];
			if (speed > 1.0f)
			{
				speed = 1.0f;
			}
			else if (speed < 0.0001f)
			{
				speed = 0.0001f;
			}
			// Only yaw changes; pitch and roll keep their current values.
			sourceAngle = Camera.main.transform.localRotation;
			Vector3 euler = sourceAngle.eulerAngles;
			euler.y = yaw;
			targetAngle = Quaternion.Euler(euler);
			leap = 0.0f;
			this.enabled = true;
		});
		this.enabled = false;
	}

	void Update () 
	{
		if (leap >= 1.0f)
		{
			leap = 1.0f;
			this.enabled = false;
		}
		leap += speed;
		if (Camera.main == null)
		{
			return;
		}
		// Quaternion.Lerp clamps t to 1, so a leap past 1 on the last frame still lands on the
		// target.
		Camera.main.transform.localRotation = Quaternion.Lerp(sourceAngle, targetAngle, leap);
	}
}
