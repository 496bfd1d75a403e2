// Stand-in for UnityEngine.Analytics (events are printed, nothing is sent) and the UnityEditor namespace (plain).
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult { Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2, TooManyItems = 3, SizeLimitReached = 4, TooManyRequests = 5, InvalidData = 6, UnsupportedPlatform = 7 }

	public static class Analytics
	{
		public static bool enabled = true;
		public static string userId { get; private set; }

		public static AnalyticsResult CustomEvent(string customEventName)
		{
			return CustomEvent(customEventName, (IDictionary<string, object>)null);
		}

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			StringBuilder sb = new StringBuilder("Analytics event: ").Append(customEventName);
			if (eventData != null)
			{
				sb.Append(" {");
				bool first = true;
				foreach (KeyValuePair<string, object> kv in eventData)
				{
					sb.Append(first ? " " : ", ").Append(kv.Key).Append('=').Append(kv.Value);
					first = false;
				}
				sb.Append(" }");
			}
			// The event is only written to the log and Ok is always returned; Unity's Analytics
			// sends it to its service and can return the other results.
			Debug.Log(sb.ToString());
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult CustomEvent(string customEventName, Vector3 position)
		{
			Debug.Log("Analytics event: " + customEventName + " at " + position);
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult SetUserId(string userId)
		{
			Analytics.userId = userId;
			Debug.Log("Analytics user id: " + userId);
			return AnalyticsResult.Ok;
		}
	}
}

namespace UnityEditor
{
	// Only SubElement's `using UnityEditor;` needs the namespace.
	public static class EditorApplication
	{
	}
}
