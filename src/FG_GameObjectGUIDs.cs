/*
 * Sets a shared static dirty flag whenever any instance is constructed, awakened, disabled or
 * destroyed; nothing here clears it. The inspector hides the guid and object arrays.
 */
using System;
using UnityEngine;

public class FG_GameObjectGUIDs : MonoBehaviour
{
	[System.NonSerialized]
	public static bool _dirty = true;
	[HideInInspector]
	public string[] guids = new string[0];
	[HideInInspector]
	public UnityEngine.Object[] objects = new UnityEngine.Object[0];

	FG_GameObjectGUIDs()
	{
		_dirty = true;
	}
	void Awake()
	{
		FG_GameObjectGUIDs._dirty = true;
	}
	void OnDisable()
	{
		FG_GameObjectGUIDs._dirty = true;
	}
	void OnDestroy()
	{
		FG_GameObjectGUIDs._dirty = true;
	}
}
