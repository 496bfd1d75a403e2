/*
 * On clients only, runs an endless coroutine that counts time spent in the game state and, for
 * each 60 seconds of it, sends a usage event and logs this object's name with the loadout manager.
 */
using UnityEngine;
using System.Collections;

public class Equipment : Equippable
{

    public override void Start()
    {
        base.Start();

        if (UDPManager.isServer == false)
        {
            StartCoroutine(ReportUsageAnalytics());
        }
    }
    
    IEnumerator ReportUsageAnalytics()
    {
        float analyticsReportTimer = 0;
        float analyticsReportFrequency = 60;

        while (true)
        {
            if (CombatManager._currentGameState == CombatManager.GameState.game)
            {
                analyticsReportTimer += Time.deltaTime;

                if (analyticsReportTimer > analyticsReportFrequency)
                {
                    // Subtracting instead of zeroing keeps the overshoot, so a timer at 60.3 fires
                    // and restarts at 0.3.
                    analyticsReportTimer -= analyticsReportFrequency;

                    PRIRITIXAnalytics.CustomEvent("EquipmentUsage", new System.Collections.Generic.Dictionary<string, object>{ 
                                             { "name", name } });

                    weaponMgr.playerMgr.loadoutMgr.LogWeaponUsage(name);
                }
            }

            yield return null;
        }
    }
}
