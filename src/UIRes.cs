/*
 * Holds the shared UI fonts and health-bar atlas; all three getters return null until LoadResource
 * has run.
 */
using UnityEngine;

public class UIRes : Singleton<UIRes>
{
	private Font _defaultFont = null;
	private Font _zongyiFont = null;

	public Font zongyiFont { get { return _zongyiFont; } }
	public Font defaultFont { get { return _defaultFont; } }

	UIAtlas _bloodAtlas = null;
	public UIAtlas bloodAtlas { get { return _bloodAtlas; } }

	public void LoadResource()
	{
		_defaultFont = ResourceMgr.Load("UIFont/Content") as Font;
		_zongyiFont  = ResourceMgr.Load("UIFont/Title") as Font;

		// The atlas comes from a prefab's UIAtlas component; a missing prefab leaves bloodAtlas
		// null.
		var prefab = ResourceMgr.Load("UIAtlas/HP") as GameObject;
		if (prefab != null)
		{
			_bloodAtlas = prefab.GetComponent<UIAtlas>();
		}
	}
}
