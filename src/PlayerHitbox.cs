using UnityEngine;


/// <summary>
/// Forwards damage to playerMgr, but any non-null challengeMgr drops it entirely.
/// </summary>
public class PlayerHitbox : MonoBehaviour {

	public PlayerManager	playerMgr;			// player manager
	public Collider			collider;			// hitbox collider


	void Start ()
	{
		// disable if my player
		if (playerMgr.isMine == true)
		{
			// Only remote players keep an active hitbox collider.
			collider.enabled = false;
		}
	}



	/// <summary>
	/// On local damage.
	/// </summary>
	public void OnLocalDamage(PlayerManager.DamageData newDamage)
	{
		// ignore dmg if a challenge is active
		if (playerMgr.combatMgr.challengeMgr != null) { return; }

		// make local player take damage
		playerMgr.OnLocalDamage(newDamage);
	}
}
