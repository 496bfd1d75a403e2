/*
 * Moves a grapple claw projectile straight ahead each fixed step. Only on the owning player's
 * side, it linecasts the claw's recent path against level geometry and hands any hit to the source
 * grapple.
 */
using UnityEngine;

public class GrappleClaw : Projectile {

	public Grapple sourceGrapple;

	/// <summary>
	/// Overrides the base Start with an empty body, so the base version is not called.
	/// </summary>
	public override void Start() {
	}

	public override void Move() {

		if (lastPosition == Vector3.zero || sleeping) {
			return;
		}

		if (hasCheckedClose) {
			lastLastPos = lastPosition;
			lastPosition = transform.position;
		}

		if (myData.activeInheritance != Vector3.zero)
			transform.position += transform.forward * myData.spd * Time.fixedDeltaTime + myData.activeInheritance * Time.fixedDeltaTime;
		else
			transform.position += transform.forward * myData.spd * Time.fixedDeltaTime;


		if (myData.sourceEquippable.weaponMgr.playerMgr.isMine) {
			RaycastHit hit;
			if (hasCheckedClose && Physics.Linecast(lastLastPos, lastPosition, out hit, LayerManager.levelGeometry)) {
				Explode(hit);
            } else if (Physics.Linecast(lastPosition, transform.position, out hit, LayerManager.levelGeometry)) {
				Explode(hit);
			}
		}

		hasCheckedClose = true;
	}

	public override void Explode(RaycastHit hit = new RaycastHit()) {
		sourceGrapple.OnGrappleClawHit(hit);
	}

}
