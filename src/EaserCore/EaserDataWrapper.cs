/*
 * ScriptableObject asset holding the curve data and a current index that starts at -1.
 */
using UnityEngine;
using System;

namespace EaserCore
{
	[System.Serializable]
	public class EaserDataWrapper : ScriptableObject
	{
		[HideInInspector]
		public EaserData data;
		[HideInInspector]
		public int current = -1;
	}
}
