/*
 * Shows an on-screen arrow pointing toward the source of a hit, for a time that grows with damage;
 * it re-aims every frame and destroys itself at the end or when disabled.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class DirectionalDamageIndicator : MonoBehaviour 
{

	public Image mySprite;
	public Vector2 scaleRange;
	public Vector2 durationRange;
	public float maxOpacity;
	public AnimationCurve animCurve;

	private Vector3 targetPos;
	private float damageFactor;
	private float currentOpacity;

	void Start () 
	{
	}

	public void Initialize(PlayerManager.DamageIndicatorPackage dataPackage)
	{
		targetPos = dataPackage.sourcePos;
		damageFactor = dataPackage.damageFactor;
		StartCoroutine(IndicatorRoutine());
	}

	private IEnumerator IndicatorRoutine()
	{
		// Mathf.Lerp clamps damageFactor to 0..1, so the duration stays inside durationRange.
		float duration = Mathf.Lerp(durationRange.x, durationRange.y, damageFactor);
		float lerper = 0;
		while (lerper < 1)
		{
			LookAtTarget();
			lerper += Time.deltaTime / duration;
			yield return null;
		}
		Destroy(this.gameObject);
	}

	void OnDisable()
	{
		Destroy (this.gameObject);
	}

	void LookAtTarget()
	{
		Vector3 targetDir = CombatManager._localPlayerMgr.normCam.WorldToScreenPoint(targetPos);
		targetDir = new Vector3(targetDir.x-(Screen.width/2f), targetDir.y-(Screen.height/2f),targetDir.z);
		// A point behind the camera projects mirrored, so the offset is flipped, and the arrow
		// shows only for targets behind or off screen. On a 1920x1080 screen an offset of (0, 700)
		// exceeds 540, so the arrow shows, pointing at 90 degrees.
		if (targetDir.z < 0)
		{
			targetDir *= -1;
			mySprite.enabled = true;
		}
		else if (Mathf.Abs(targetDir.x) > (Screen.width/2f) || Mathf.Abs(targetDir.y) > (Screen.height/2f))
		{
			mySprite.enabled = true;
		}
		else
		{
			mySprite.enabled = false;
		}
		float targetAngle = Mathf.Atan2(targetDir.y, targetDir.x)*Mathf.Rad2Deg;
		transform.localEulerAngles = Vector3.forward * targetAngle;
	}
}
