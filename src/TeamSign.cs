/*
 * Tints every assigned renderer with CombatManager's friendly or enemy colour, chosen by comparing
 * this sign's teamId with the local player's team. SetTeam2 only changes teamId, so SetColor must
 * run again for the change to show.
 */
using UnityEngine;

public class TeamSign : MonoBehaviour
{
	public Renderer[] renderers;
	public int teamId = 1;

	// Use this for initialization
	void Start ()
	{
		SetColor();
	}

	public void SetTeam2()
	{
		teamId = 2;
	}

	public void SetColor()
	{
		Color team = Color.white;

		if (PlayerManager.localPlayerTeam != 0) {
			if (PlayerManager.localPlayerTeam == teamId) {
				team = CombatManager._friendlyColor;
			} else {
				team = CombatManager._enemyColor;
			}
		} else {
			// With no local team, team 1 reads as friendly, team 2 as enemy, and any other id
			// stays white.
			if (teamId == 1) {
				team = CombatManager._friendlyColor;
			} else if (teamId == 2) {
				team = CombatManager._enemyColor;
			}
		}


		for(int i=0; i<renderers.Length; i++)
		{
			renderers[i].material.color = team;
		}
	}
}
