/*
 * Keeps the first object with this component alive across scene loads and destroys every later
 * copy in Awake.
 */
using UnityEngine;

public class SingletonStableProperty : MonoBehaviour
{
	private static GameObject ins = null;
	private void Awake()
	{
		if (ins == null)
		{
			DontDestroyOnLoad(gameObject);
			ins = gameObject;
		}
		else
		{
			Debug.Log("<color=red>SingletonStableProperty Recreate, Destroy it! name=" + base.name + "</color>");
			DestroyImmediate(gameObject);
		}
	}
}
