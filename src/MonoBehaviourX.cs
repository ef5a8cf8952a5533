/*
 * Gives every component a child event scope, destroyed in OnDestroy.
 */
using UnityEngine;

public class MonoBehaviourX : MonoBehaviour
{
	protected EventScope scope;

	protected MonoBehaviourX()
	{
		scope = Eventer.Create();
	}
	protected void OnDestroy()
	{
		scope.Destroy();
		scope = null;
	}
}
