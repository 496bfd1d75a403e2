/*
 * Extends the shared equippable with usage reporting. On clients only, a coroutine reports this
 * weapon's name once per minute spent in the game state, both to an analytics event and to the
 * loadout manager.
 */
using UnityEngine;
using System.Collections;

public class Weapon : Equippable 
{
	public override void Start ()
	{
		base.Start ();

		// Called on clients
		if (UDPManager.isServer == false)
		{
			StartCoroutine (ReportUsageAnalytics ());
		}
	}

	IEnumerator ReportUsageAnalytics ()
	{
		float analyticsReportTimer = 0f;
		float analyticsReportFrequency = 60f;

		while (true) 
		{
			if (CombatManager._currentGameState == CombatManager.GameState.game)
			{
				analyticsReportTimer += Time.deltaTime;
							
				// Simple timer to ensure we're only reporting once a minute
				if (analyticsReportTimer > analyticsReportFrequency)
				{
					// Subtracting instead of resetting keeps the overshoot, e.g. a timer of 60.02
					// carries 0.02 toward the next report.
					analyticsReportTimer -= analyticsReportFrequency;

					string eventName = "WeaponUsage";
					System.Collections.Generic.Dictionary<string, object> attributeDict = new System.Collections.Generic.Dictionary<string, object>();

					attributeDict.Add ("name", name);
					PRIRITIXAnalytics.CustomEvent (eventName, attributeDict);
					weaponMgr.playerMgr.loadoutMgr.LogWeaponUsage (name);				
				}
			}

			yield return null;
		}
	}

}
