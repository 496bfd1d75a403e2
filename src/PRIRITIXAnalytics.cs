/*
 * Wraps Unity Analytics in static helpers: event names from the editor or from test client or
 * server builds get a "Testing-" prefix, and user IDs pass straight through.
 */
using UnityEngine;
using System.Collections.Generic;

public class PRIRITIXAnalytics : MonoBehaviour {
	
	public static void CustomEvent(string eventName, Dictionary<string, object> eventData)
	{
		if (Application.isEditor || Sys.buildType == Sys.BuildType.testClient || Sys.buildType == Sys.BuildType.testServer)
		{
			UnityEngine.Analytics.Analytics.CustomEvent("Testing-"+eventName, eventData);
		}
		else UnityEngine.Analytics.Analytics.CustomEvent(eventName, eventData);
	}
	
	public static void SetUserId(string userId)
	{
		UnityEngine.Analytics.Analytics.SetUserId(userId);
	}
}
