/*
 * Serializable store of named animation curves, each one starting as a straight line from (0,0) to
 * (1,1).
 */
using System;
using UnityEngine;

namespace EaserCore
{
	[System.Serializable]
	public class EaserData
	{
		[HideInInspector]
		public EaserEaseObject[] eases;
	}

	[System.Serializable]
	public class EaserEaseObject
	{
		public string name = string.Empty;
		public AnimationCurve curve = new AnimationCurve(new Keyframe[] { new Keyframe(0f,0f), new Keyframe(1f,1f) });
	}
}
