// Inheritance.CalculateInheritance, the shooter's velocity a shot takes with it.
using UnityEngine;
using Xunit;

public class InheritanceTests
{
	// An inactive pilot: PlayerManager's own Awake and Start stay out of the sum.
	static PlayerManager Shooter(Vector3 velocity, Transform aimPivot)
	{
		GameObject go = new GameObject("Pilot");
		go.SetActive(false);
		PlayerManager p = go.AddComponent<PlayerManager>();
		// The fields are set directly because the inactive object never runs its own setup; a null
		// aimPivot leaves the aim on the object's own +z.
		p.currentVelocity = velocity;
		p.aimPivot = aimPivot;
		return p;
	}

	static Vector3 Calc(float strength, Inheritance.InheritanceType type, PlayerManager shooter)
	{
		return Inheritance.CalculateInheritance(new Inheritance.InheritancePackage(strength, type), shooter);
	}

	[Fact]
	public void EachType_TakesItsShareOfTheVelocity()
	{
		using (new GameWorld())
		{
			// Trace with velocity (30, 0, 40) aimed along +z: full at strength 0.5 halves all of
			// it, forward keeps only the z part, lateral keeps the rest, and none gives zero.
			PlayerManager p = Shooter(new Vector3(30f, 0f, 40f), null); // aims along transform.forward (+z)
			Assert.Equal(new Vector3(15f, 0f, 20f), Calc(0.5f, Inheritance.InheritanceType.full, p));
			Assert.Equal(new Vector3(0f, 0f, 40f), Calc(1f, Inheritance.InheritanceType.forward, p));
			Assert.Equal(new Vector3(30f, 0f, 0f), Calc(1f, Inheritance.InheritanceType.lateral, p));
			Assert.Equal(Vector3.zero, Calc(1f, Inheritance.InheritanceType.none, p));
		}
	}

	[Fact]
	public void Forward_FollowsTheAimPivotAndIgnoresBackwardMotion()
	{
		using (new GameWorld())
		{
			GameObject pivot = new GameObject("AimPivot");
			pivot.transform.rotation = Quaternion.Euler(0f, 90f, 0f); // aims along +x
			PlayerManager p = Shooter(new Vector3(10f, 0f, 5f), pivot.transform);
			// A 90° yaw turns the aim to +x, so of (10, 0, 5) only x = 10 counts as forward; the
			// 4-digit tolerance absorbs the rotation's float error.
			Vector3 forward = Calc(1f, Inheritance.InheritanceType.forward, p);
			Assert.Equal(10f, forward.x, 4);
			Assert.Equal(0f, forward.z, 4);
			// Moving against the aim gives a negative forward part, which comes out as zero
			// instead of a backward push.
			p.currentVelocity = new Vector3(-10f, 0f, 5f);
			Assert.Equal(Vector3.zero, Calc(1f, Inheritance.InheritanceType.forward, p));
			// A null package or a null shooter gives zero instead of throwing.
			Assert.Equal(Vector3.zero, Inheritance.CalculateInheritance(null, p));
			Assert.Equal(Vector3.zero, Calc(1f, Inheritance.InheritanceType.full, null));
		}
	}
}
