/*
 * Runs a hold-to-grapple rope from input. Primary fire raycasts forward and, on a hit, pins the
 * claw to the struck object and records the rope length; releasing the button returns the claw to
 * the barrel. While grappling, each fixed step applies a rope constraint to the parent's
 * Rigidbody, plus a pull that ramps up while secondary fire is held. Every frame redraws the rope
 * and moves an impact preview.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GrappleOld : MonoBehaviour {

	public Transform grappleBarrel;
	public Transform grappleClaw;
	public GameObject impactPreview;

	public LineRenderer grappleLineRenderer;

	public float shootSpeed = 300;

	bool isGrappling = false;

	float grappleReach = 2000;

	float currentGrappleDistance = 0;

	public Vector2 pullSpeed = new Vector2(1, 2);
	float currentPullSPeed = 0;

	public float acceleration = 0.05f;
	public float deceleration = 0.2f;

	Vector3 previousClawPosition = Vector3.zero;


	void Start() {
		GrappleStart();
    }

	void FixedUpdate() {
		GrappleFixedUpdate();
    }

	void Update() {
		GrappleUpdate();
	}



	void GrappleStart() {
		currentPullSPeed = pullSpeed.x;
	}

	void GrappleUpdate() {
		if (cInput.GetKeyDown("PrimaryFire")) {
			StartCoroutine(ShootGrapple());
		}
		if (cInput.GetKeyUp("PrimaryFire")) {
			ResetGrapple();
		}

		grappleLineRenderer.SetPosition(0, grappleBarrel.position);
		grappleLineRenderer.SetPosition(1, grappleClaw.position);

		if (!isGrappling) {
			UpdateImpactPreviewLocation();
		} else {
			impactPreview.transform.position = grappleClaw.position;
		}

		impactPreview.transform.LookAt(transform);
	}

	void GrappleFixedUpdate() {
		if (isGrappling) {
			UpdateGrappleLength(cInput.GetButton("SecondaryFire"));
		} else {
			// With the defaults, a pull speed of 2 drops back near 1 in about five fixed steps of
			// 0.2. The test comes before the subtraction, so it can stop slightly below x.
			if (currentPullSPeed > pullSpeed.x) {
				currentPullSPeed -= deceleration;
			}
		}
	}

	void UpdateImpactPreviewLocation() {
		Ray ray = new Ray(transform.position, transform.forward);
		RaycastHit hit;

		LayerMask yesGrappleLayer = (1 << 0);
		LayerMask noGrappleLayer = (1 << 10);

		LayerMask combinedLayer = yesGrappleLayer | noGrappleLayer;

		if (Physics.Raycast(ray, out hit, grappleReach, combinedLayer)) {
			impactPreview.transform.position = hit.point;
			impactPreview.SetActive(true);
		} else {
			impactPreview.SetActive(false);
		}
	}

	IEnumerator ShootGrapple() {
		Vector3 originPoint = transform.position;
		Vector3 impactPoint = Vector3.zero;

		Ray ray = new Ray(transform.position, transform.forward);
		RaycastHit hit;

		LayerMask yesGrappleLayer = (1 << 0);
		LayerMask noGrappleLayer = (1 << 10);

		LayerMask combinedLayer = yesGrappleLayer | noGrappleLayer;

		if (Physics.Raycast(ray, out hit, grappleReach, combinedLayer)) {
			impactPoint = hit.point;
			impactPreview.SetActive(true);
			impactPreview.transform.position = hit.point;
		} else {
			// A miss leaves the claw, the rope state and the preview untouched.
			yield break;
		}

		// This distance is the rope length that the constraint in UpdateGrappleLength enforces.
		currentGrappleDistance = Vector3.Distance(originPoint, impactPoint);

		grappleClaw.position = impactPoint;
		previousClawPosition = grappleClaw.position;
		// Parenting the claw to the hit object makes it follow that object if it moves.
		grappleClaw.parent = hit.transform;

		isGrappling = true;
		yield return null;
	}

	void CheckForGrappleBreak() {
	}

	void UpdateGrappleLength(bool isPulling) {
		float currentDistance = Vector3.Distance(transform.position, grappleClaw.position);
		Vector3 pullVector = grappleClaw.position - transform.position;
		Vector3 pullDirection = pullVector;
		Vector3 pullForce = Vector3.zero;

		if (isPulling) {
			if (currentPullSPeed < pullSpeed.y) {
				currentPullSPeed += acceleration;
			}
			pullForce = pullDirection.normalized * currentPullSPeed;
		} else {
			if (currentPullSPeed > pullSpeed.x) {
				currentPullSPeed -= deceleration;
			}
		}
		// The rope only shortens: once the player gets closer, the shorter distance becomes the
		// new limit, so pulling ratchets the player in.
		if (currentDistance < currentGrappleDistance) {
			currentGrappleDistance = currentDistance;
		}
		// Predicts next-step positions: the player from the parent Rigidbody's velocity, and the
		// claw by repeating its last movement. This needs a Rigidbody on the parent.
		Vector3 assignedPosition = transform.position + transform.parent.GetComponent<Rigidbody>().velocity * Time.deltaTime;
		Vector3 clawMove = (grappleClaw.position - previousClawPosition);
		Vector3 assumedClawPosition = grappleClaw.position + clawMove;
		Vector3 extraForce = Vector3.zero;
		bool isApproaching = Vector3.Distance(grappleClaw.position, transform.position) > Vector3.Distance(assumedClawPosition, assignedPosition);
		previousClawPosition = grappleClaw.position;

		Vector3 toClaw = assumedClawPosition - assignedPosition;
		float clawDistance = Vector3.Distance(assumedClawPosition, assignedPosition);
		Vector3 clawDirection = toClaw * (1f / clawDistance);

		float relativeSpeed = Vector3.Dot((clawMove - transform.parent.GetComponent<Rigidbody>().velocity * Time.deltaTime), clawDirection);
		float overextension = (clawDistance - currentGrappleDistance);
		// Example: a predicted distance of 12 with a rope length of 10 and no relative speed gives
		// a correction of 2, which is added as velocity toward the claw.
		float correction = relativeSpeed + overextension;
		float appliedCorrection = correction;

		// Moving closer needs no correction, so only stretching beyond the rope length is
		// resisted.
		if (isApproaching) {
			appliedCorrection = 0;
		}
		Vector3 constraintVelocity = (clawDirection) * (appliedCorrection);


		transform.parent.GetComponent<Rigidbody>().velocity += constraintVelocity + pullForce + extraForce;


		CheckForGrappleBreak();
	}

	void ResetGrapple() {
		grappleClaw.position = grappleBarrel.position;
		// Re-parenting keeps the world scale, so localScale is reset to one under the barrel.
		grappleClaw.parent = grappleBarrel;
		grappleClaw.localScale = Vector3.one;
		isGrappling = false;
		currentGrappleDistance = 0;
	}
}
