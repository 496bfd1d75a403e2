/*
 * Forwards JSON messages to Unity's console, with errors logged as errors.
 */
using UnityEngine;

namespace Boomlagoon.JSON
{
	static class JSONLogger
	{
		public static void Log(string str)
		{
			Debug.Log(str);
		}

		public static void Error(string str)
		{
			Debug.LogError(str);
		}
	}
}
