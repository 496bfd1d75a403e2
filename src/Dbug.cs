using UnityEngine;
using System.Diagnostics;

public class Dbug : MonoBehaviour {

	public static int _simulatedLatency = 0;
	public static int _simulatedPacketLoss = 0;

	[Conditional("DEV")]
	public static void Log (string stringToLog, bool relayToEditor = false) {
		if (relayToEditor && !UnityEngine.Application.isEditor) {
			stringToLog += "\n\nFrom client: " + CombatManager._localPlayerMgr.netSyncer.owner.ToString();
			byte[] data = NetworkSerializer.sString("Relay from client" + CombatManager._localPlayerMgr.netSyncer.owner.ToString() + ": " + stringToLog);
			NetworkTrafficManager.QueueLocalRPCUpdate(0, "DbugRelay", data);
		} else {
#if DEV
			UnityEngine.Debug.Log(stringToLog + "\n\n" + StackTraceUtility.ExtractStackTrace());
#endif
		}
	}

	[Conditional("DEV")]
	public static void LogWarning (string stringToLog) {
#if DEV
		UnityEngine.Debug.LogWarning(stringToLog);
#endif
	}

	public static void LogError (string stringToLog) {
		UnityEngine.Debug.LogError(stringToLog);
	}

	[Conditional("DEV")]
	public static void DrawRay (Vector3 start, Vector3 direction, Color color) {
		UnityEngine.Debug.DrawRay(start, direction, color);
	}

	[Conditional("DEV")]
	public static void DrawLine (Vector3 start, Vector3 end, Color color) {
		UnityEngine.Debug.DrawLine(start, end, color);
	}

	public static void TryPauseEditor () {

	}
}
