// Replaces the vp_Spring class of a first-person kit: a damped spring on a Transform's position, rotation or scale (real maths, stepped by FixedUpdate).
using UnityEngine;

public class vp_Spring
{
	public enum UpdateMode
	{
		Position,
		PositionAdditive,
		Rotation,
		RotationAdditive,
		Scale,
		ScaleAdditive
	}

	public UpdateMode Mode;
	public bool AutoUpdate;
	public Transform Transform;

	public Vector3 State = Vector3.zero;
	public Vector3 RestState = Vector3.zero;
	public Vector3 Velocity = Vector3.zero;
	// Share of the distance to rest added to the velocity per step (per axis).
	public Vector3 Stiffness = new Vector3(0.5f, 0.5f, 0.5f);
	// Share of the velocity kept per step (per axis).
	public Vector3 Damping = new Vector3(0.75f, 0.75f, 0.75f);
	public float MinVelocity = 0.0000001f;
	public float MaxVelocity = 10000.0f;
	public Vector3 MinState = new Vector3(-10000, -10000, -10000);
	public Vector3 MaxState = new Vector3(10000, 10000, 10000);

	const int MaxSoftFrames = 120;
	Vector3[] softForce = new Vector3[MaxSoftFrames];

	public vp_Spring(Transform transform, UpdateMode mode, bool autoUpdate = true)
	{
		Transform = transform;
		Mode = mode;
		AutoUpdate = autoUpdate;
	}

	// One step: pending soft force, spring and damping, then (with AutoUpdate) the Transform.
	public void FixedUpdate()
	{
		if (softForce[0] != Vector3.zero)
		{
			AddForce(softForce[0]);
			for (int i = 1; i < MaxSoftFrames; i++)
				softForce[i - 1] = softForce[i];
			softForce[MaxSoftFrames - 1] = Vector3.zero;
		}

		Velocity += Vector3.Scale(RestState - State, Stiffness);
		Velocity = Vector3.Scale(Velocity, Damping);
		Velocity = Vector3.ClampMagnitude(Velocity, MaxVelocity);
		if (Velocity.sqrMagnitude < MinVelocity * MinVelocity)
			Velocity = Vector3.zero;

		State += Velocity;
		State = new Vector3(Mathf.Clamp(State.x, MinState.x, MaxState.x),
			Mathf.Clamp(State.y, MinState.y, MaxState.y),
			Mathf.Clamp(State.z, MinState.z, MaxState.z));

		if (AutoUpdate)
			Apply();
	}

	void Apply()
	{
		if (Transform == null)
			return;
		switch (Mode)
		{
			case UpdateMode.Position: Transform.localPosition = State; break;
			case UpdateMode.PositionAdditive: Transform.localPosition += Velocity; break;
			case UpdateMode.Rotation: Transform.localEulerAngles = State; break;
			case UpdateMode.RotationAdditive: Transform.localEulerAngles += Velocity; break;
			case UpdateMode.Scale: Transform.localScale = State; break;
			case UpdateMode.ScaleAdditive: Transform.localScale += Velocity; break;
		}
	}

	// An instant push.
	public void AddForce(Vector3 force)
	{
		Velocity = Vector3.ClampMagnitude(Velocity + force, MaxVelocity);
	}

	// A push spread evenly over the next 'frames' steps (1..120).
	public void AddSoftForce(Vector3 force, float frames)
	{
		int n = Mathf.Clamp(Mathf.RoundToInt(frames), 1, MaxSoftFrames);
		Vector3 each = force / n;
		for (int i = 0; i < n; i++)
			softForce[i] += each;
	}

	public void StopSoftForce()
	{
		for (int i = 0; i < MaxSoftFrames; i++)
			softForce[i] = Vector3.zero;
	}

	public void Stop(bool includeSoftForce = false)
	{
		Velocity = Vector3.zero;
		if (includeSoftForce)
			StopSoftForce();
	}

	// Back to rest at once.
	public void Reset()
	{
		Velocity = Vector3.zero;
		State = RestState;
		StopSoftForce();
	}
}
