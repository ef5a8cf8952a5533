/*
 * Fires the Lua "BornCallback" event with its actorId once, when the component starts.
 */
using UnityEngine;

public class BornEvent : MonoBehaviour
{
	public int actorId = 0;
	// Use this for initialization
	void Start () 
	{
		LuaFunSet.FireEvent("BornCallback", new object[] { actorId });
	}
}
