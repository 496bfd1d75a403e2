/*
 * Animates a stand made of shard transforms around a core renderer. InitializeTriangles must run
 * first: it records each shard's rest pose, outward direction, phase offset and two random target
 * rotations. Update reads these every frame while the status is idle or aggrevated, pushing shards
 * in and out and swinging them toward their rotations while the stand spins. SetIdle and
 * SetAggrevated switch status and shard colour, and UpdateTriangleCount and SetDamagedTriangles
 * hide or recolour shards from the front of the active list. A static stand skips the shard and
 * colour work.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class FlagStand : MonoBehaviour {

	public Transform[] triangles;
	public Vector3[] triangleVectors;
	public Vector3[] restPositions;
	public Quaternion[] restRotations;
	public float[] randomOffsets;
	public float[] currentTriangleDistances;
	private float restDistance;

	public float offsetFactor = 0.1f;

	public float idleDistanceMin = 0.8f;
	public float idleDistanceMax = 1f;
	public float idleDriftSpeed = 1f;

	public float aggrevatedDriftSpeed = 20f;
	public float aggrevatedDistanceMin = 0.8f;
	public float aggrevatedDistanceMax = 1f;

	public float rotationSpeedX = 10f;
	public float rotationSpeedY = 10f;

	public float maxIdleRotation = 10;
	public float maxAggrevatedRotation = 40;

	public Transform testT;
	public Quaternion[] currentRotations;

	public Quaternion[] randomIdleRotations;
	public Quaternion[] randomAggrevatedRotations;

	public bool isStaticStand = false;

	public HealGem healGem;
	public GameObject healGemPrefab;
	public float healGemOffset = 105;

	public enum Status {
		inactive,
		idle,
		aggrevated,
		lockdown,
	}

	public FlagStand.Status currentStatus;

	public Material triangleMaterial;
	Material privateMaterial;

	public Renderer core;
	public Color idleColor;
	public Color aggrevatedColor;
	public Color damagedColor = Color.red;

	public float aggrevatedRotateFactor = 3;

	List<Transform> activeTriangles;
	List<Transform> softTriangles;
	List<Transform> inactiveTriangles;

	/// <summary>
	/// This only re-enables renderers; shards already removed from the active list stay out of it.
	/// </summary>
	public void ResetTriangles() {
		for (int i = 0; i < triangles.Length; i++) {
			triangles[i].GetComponent<Renderer>().enabled = true;
		}
	}

	public void CreateHealGem() {
		// At most one gem exists: a new one is spawned only while the field is empty or the gem
		// has been destroyed.
		if (healGem == null) {
			GameObject healGemObject = Instantiate(healGemPrefab, transform.position + Vector3.up * healGemOffset, Quaternion.Euler(new Vector3(90, 0, 0))) as GameObject;
			healGem = healGemObject.GetComponent<HealGem>();
		}
	}

	public void InitializeTriangles() {
		if (isStaticStand) {
			return;
		}
		int arrayLength = triangles.Length;

		privateMaterial = triangleMaterial;

		activeTriangles = new List<Transform>();
		softTriangles = new List<Transform>();
		inactiveTriangles = new List<Transform>();

		triangleVectors = new Vector3[arrayLength];
		restPositions = new Vector3[arrayLength];
		currentTriangleDistances = new float[arrayLength];
		randomOffsets = new float[arrayLength];

		restRotations = new Quaternion[arrayLength];
		randomIdleRotations = new Quaternion[arrayLength];
		randomAggrevatedRotations = new Quaternion[arrayLength];
		currentRotations = new Quaternion[arrayLength];

		for (int i = 0; i < arrayLength; i++) {
			// The direction is taken in world space from the stand's centre at initialization
			// time, and is then used to offset the shard's local position.
			triangleVectors[i] = (triangles[i].position - transform.position).normalized;
			restPositions[i] = triangles[i].localPosition;
			restRotations[i] = triangles[i].localRotation;
			// A per-shard phase offset keeps the shards from drifting in lockstep.
			randomOffsets[i] = Random.Range(-offsetFactor, offsetFactor);
			randomIdleRotations[i] = restRotations[i] *
			                         Quaternion.Euler(Random.Range(-maxIdleRotation, maxIdleRotation),
				                         Random.Range(-maxIdleRotation, maxIdleRotation),
				                         Random.Range(-maxIdleRotation, maxIdleRotation));
			randomAggrevatedRotations[i] = restRotations[i] *
			                               Quaternion.Euler(Random.Range(-maxAggrevatedRotation, maxAggrevatedRotation),
				                               Random.Range(-maxAggrevatedRotation, maxAggrevatedRotation),
				                               Random.Range(-maxAggrevatedRotation, maxAggrevatedRotation));

			activeTriangles.Add(triangles[i]);
			triangles[i].GetComponent<Renderer>().enabled = true;
		}

	}

	public void SetColor(Color newColor) {
		if (isStaticStand) {
			return;
		}
		// Reading material gives this renderer its own material instance, so other objects that
		// share the asset are not tinted.
		core.material.color = newColor;
	}

	public void SetShardColor(Color newColor) {
		if (isStaticStand) {
			return;
		}
		for (int i = 0; i < triangles.Length; i++) {
			triangles[i].GetComponent<Renderer>().material.color = newColor;
		}
	}

	/// <summary>
	/// Inactive and lockdown both leave the shards frozen in their last pose.
	/// </summary>
	void Update() {
		if (currentStatus == Status.idle) {
			IdleAnimation();
		}
		else if (currentStatus == Status.aggrevated) {
			AggrevatedAnimation();
		}
		else if (currentStatus == Status.lockdown) {
			return;
		}
	}

	public void SetAggrevated() {
		currentStatus = Status.aggrevated;
		SetShardColor(aggrevatedColor);
	}

	public void SetIdle() {
		currentStatus = Status.idle;
		SetShardColor(idleColor);
	}

	public void SetDamagedTriangles(float softDamage) {
		if (isStaticStand) {
			return;
		}
		// Example: 10 shards at softDamage 0.35 recolour the first 3 active shards. The count is
		// capped at the size of the active list.
		int numDamaged = (int)(triangles.Length * softDamage);
		numDamaged = Mathf.Min(numDamaged, activeTriangles.Count);
		for (int i = 0; i < numDamaged; i++) {
			activeTriangles[i].GetComponent<Renderer>().material.color = damagedColor;
		}
	}

	public void UpdateTriangleCount(float progress) {
		if (isStaticStand) {
			return;
		}
		// progress is a number between 0 and 1
		// triangles.Length is number of triangles that exist
		// activeTriangles.Count is number of triangles visible

		if (activeTriangles == null) {
			return;
		}

		// desired number of triangles to be visible
		int desiredActive = (int)(triangles.Length * progress);

		// Example: 10 shards at progress 0.45 give desiredActive 4, so with 10 still active, 6
		// shards are hidden. A higher progress never shows shards again.
		int shardSubtractNum = activeTriangles.Count - desiredActive;

		shardSubtractNum = Mathf.Clamp(shardSubtractNum, 0, activeTriangles.Count);

		if (shardSubtractNum > 0) {
			for (int i = 0; i < shardSubtractNum; i++) {
				// Each coroutine runs up to its first yield straight away, so removal happens
				// inside this loop and every call takes the next shard from the front.
				StartCoroutine(SubtractTriangleRoutine());
			}
		}
	}

	IEnumerator SubtractTriangleRoutine() {
		activeTriangles[0].gameObject.GetComponent<Renderer>().enabled = false;
		activeTriangles.RemoveAt(0);
		yield return null;
	}

	/// <summary>
	/// The sine, its -1..1 range and the idle distance bounds go to ShiftRange to scale the outward
	/// offset. Rotation slerps by the sine's absolute value, so shards are at rest at zero
	/// crossings and reach their random rotation at each peak.
	/// </summary>
	void IdleAnimation() {
		if (isStaticStand) {
			return;
		}
		for (int i = 0; i < triangles.Length; i++) {
			float driftValue = Mathf.Sin((Time.time * idleDriftSpeed) + randomOffsets[i]);
			
			triangles[i].localPosition = restPositions[i] + triangleVectors[i] * PRIRITIX_Utilities.ShiftRange(-1, 1, driftValue, idleDistanceMin, idleDistanceMax);
			triangles[i].localRotation = Quaternion.Slerp(restRotations[i],
				randomIdleRotations[i], Mathf.Abs(driftValue));


		}

		// Spins the whole stand at a frame-rate independent rate, in degrees per second.
		transform.Rotate(new Vector3(rotationSpeedX * Time.deltaTime, rotationSpeedY * Time.deltaTime, 0));
	}

	/// <summary>
	/// Uses the same motion as the idle animation, but with the aggrevated speed, distance range
	/// and wider rotations, and with the spin multiplied by aggrevatedRotateFactor.
	/// </summary>
	void AggrevatedAnimation() {
		if (isStaticStand) {
			return;
		}
		for (int i = 0; i < triangles.Length; i++) {
			float driftValue = Mathf.Sin((Time.time * aggrevatedDriftSpeed) + randomOffsets[i]);

			triangles[i].localPosition = restPositions[i] + triangleVectors[i] *
					PRIRITIX_Utilities.ShiftRange(-1, 1, driftValue, aggrevatedDistanceMin, aggrevatedDistanceMax);

			triangles[i].localRotation = Quaternion.Slerp(restRotations[i],
				randomAggrevatedRotations[i], Mathf.Abs(driftValue));

		}

		transform.Rotate(
			new Vector3(rotationSpeedX * Time.deltaTime, rotationSpeedY * Time.deltaTime, 0) * aggrevatedRotateFactor);
	}
}
