using UnityEngine;

/// <summary>
/// How much of the shooter's own velocity a shot takes with it. The result is a velocity in units
/// per second that projectiles add to their flight (Projectile, GrappleClaw, the orbital blade's
/// teleport orb, rockets).
/// </summary>
public class Inheritance
{
	public enum InheritanceType
	{
		none = 0,
		full = 1,       // the whole velocity
		forward = 2,    // only the part along the aim, and only when moving forward
		lateral = 3,    // only the part across the aim
	}

	[System.Serializable]
	public class InheritancePackage
	{
		// 0..1 share of the chosen velocity
		public float strength;
		public InheritanceType inheritanceType;

		public InheritancePackage()
		{
		}

		public InheritancePackage(float Strength, InheritanceType InheritanceType)
		{
			strength = Strength;
			inheritanceType = InheritanceType;
		}
	}

	/// <summary>
	/// For example strength 0.5, full, moving at (0, 0, 40): the shot gains (0, 0, 20).
	/// </summary>
	public static Vector3 CalculateInheritance(InheritancePackage pkg, PlayerManager shooter)
	{
		if (pkg == null || shooter == null)
		{
			return Vector3.zero;
		}

		Vector3 velocity = shooter.currentVelocity;
		Vector3 aim = shooter.aimPivot != null ? shooter.aimPivot.forward : shooter.transform.forward;
		Vector3 alongAim = Vector3.Project(velocity, aim);

		Vector3 inherited = Vector3.zero;
		switch (pkg.inheritanceType)
		{
			case InheritanceType.full:
				inherited = velocity;
				break;
			case InheritanceType.forward:
				if (Vector3.Dot(velocity, aim) > 0)
				{
					inherited = alongAim;
				}
				break;
			case InheritanceType.lateral:
				inherited = velocity - alongAim;
				break;
		}

		return inherited * pkg.strength;
	}
}
