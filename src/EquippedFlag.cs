using UnityEngine;
using System.Collections;
using ProtoBuf;

/// <summary>
/// The carried flag as the fifth WeaponManager slot (currentEquip[4]). It shows the held flag
/// model and receives the same messages as the equippables. Primary fire throws the flag along
/// the aim, secondary fire lets go of it; both go through the Flag, which asks the server.
/// </summary>
public class EquippedFlag : MonoBehaviour
{
	[ProtoContract(SkipConstructor = true)]
	public class FlagThrowData
	{
		[ProtoMember(1)]
		public NetworkTrafficManager.NetVector3 throwPos;
		[ProtoMember(2)]
		public NetworkTrafficManager.NetVector3 throwVector;
		[ProtoMember(3)]
		public bool zeroG;

		public FlagThrowData(Vector3 ThrowPos, Vector3 ThrowVector, bool ZeroG)
		{
			throwPos = new NetworkTrafficManager.NetVector3(ThrowPos);
			throwVector = new NetworkTrafficManager.NetVector3(ThrowVector);
			zeroG = ZeroG;
		}
	}

	public WeaponManager weaponMgr;

	public float throwSpeed = 60f;
	// Distance ahead of the aim pivot where the thrown flag appears
	public float throwDistance = 5f;
	public float takeOutDuration = 0.125f;
	public float putAwayDuration = 0.125f;
	public Vector3 awayEulers = new Vector3(30f, 300f, 8f);

	public bool isActive;

	public void SetWeaponManager(WeaponManager newWeaponManager)
	{
		weaponMgr = newWeaponManager;
	}

	public IEnumerator TakeOut()
	{
		isActive = false;
		if (weaponMgr == null)
		{
			yield break;
		}

		weaponMgr.EnableRenderers(gameObject);
		if (weaponMgr.playerMgr.isMine)
		{
			// The flag has no clip, so the ammo counter is hidden.
			weaponMgr.hudMgr.UpdateAmmo(-1);
		}

		yield return StartCoroutine(RotationRoutine(takeOutDuration, true));
		isActive = true;
	}

	/// <summary>
	/// Clears WeaponManager.isPuttingAway when lowered, which lets the next item come out.
	/// </summary>
	public IEnumerator PutAway()
	{
		isActive = false;
		if (weaponMgr == null)
		{
			yield break;
		}

		yield return StartCoroutine(RotationRoutine(putAwayDuration, false));
		yield return null;
		weaponMgr.isPuttingAway = false;
		weaponMgr.DisableRenderers(gameObject);
	}

	public void PutAwayImmediately()
	{
		isActive = false;
		if (weaponMgr == null)
		{
			return;
		}
		weaponMgr.DisableRenderers(gameObject);
	}

	IEnumerator RotationRoutine(float duration, bool isTakingOut)
	{
		Quaternion away = Quaternion.Euler(awayEulers);
		Quaternion startRot = isTakingOut ? away : Quaternion.identity;
		Quaternion endRot = isTakingOut ? Quaternion.identity : away;

		float lerper = 0f;
		while (lerper < 1f && duration > 0)
		{
			transform.localRotation = Quaternion.Slerp(startRot, endRot, lerper);
			lerper += Time.deltaTime / duration;
			yield return null;
		}
		transform.localRotation = endRot;
	}

	/// <summary>
	/// The Flag object rides as a child named "Flag" of the carrier's smoothed renderer.
	/// </summary>
	Flag GetCarriedFlag()
	{
		if (weaponMgr == null || weaponMgr.playerMgr.smoother == null)
		{
			return null;
		}
		Transform flagT = weaponMgr.playerMgr.smoother.rendererT.FindChild("Flag");
		if (flagT == null)
		{
			return null;
		}
		return flagT.GetComponent<Flag>();
	}

	public void PrimaryFireStart()
	{
		if (!isActive || !weaponMgr.playerMgr.isMine)
		{
			return;
		}

		Flag carriedFlag = GetCarriedFlag();
		if (carriedFlag == null)
		{
			return;
		}

		PlayerManager playerMgr = weaponMgr.playerMgr;
		Transform aim = playerMgr.aimPivot;
		Vector3 throwPos = aim.position + aim.forward * throwDistance;
		Vector3 throwVector = aim.forward * throwSpeed + playerMgr.currentVelocity;

		// The flag falls only where the thrower walks under gravity, as a dropped flag does.
		bool zeroG = !(playerMgr.currentPlayerState == PlayerManager.PlayerState.NormGrav || playerMgr.currentPlayerState == PlayerManager.PlayerState.ZeroGravToNormGrav);

		isActive = false;
		carriedFlag.OnLocalThrow(new FlagThrowData(throwPos, throwVector, zeroG));
		weaponMgr.SelectLastWeapon();
	}

	public void SecondaryFireStart()
	{
		if (!isActive || !weaponMgr.playerMgr.isMine)
		{
			return;
		}

		Flag carriedFlag = GetCarriedFlag();
		if (carriedFlag == null)
		{
			return;
		}

		isActive = false;
		carriedFlag.OnLocalDrop();
		weaponMgr.SelectLastWeapon();
	}

	// The remaining slot messages have nothing to do for a flag: no continuous fire, no clip to
	// reload, nothing to change on reselect or burst.
	public void PrimaryFireContinue() {}
	public void PrimaryFireEnd() {}
	public void SecondaryFireContinue() {}
	public void SecondaryFireEnd() {}
	public void OnReload() {}
	public void Reselect() {}
	public void RefreshBurstAttributes() {}
}
