/*
 * Sets this object's lens flare brightness each frame from the distance to the local player's
 * hitbox. The distance is normalised over distanceRange and shaped by brightnessCurve; a curve
 * value of 0 gives brightnessRange.y and 1 gives brightnessRange.x. On the server the component
 * removes itself.
 */
using UnityEngine;

public class CloseFlareController : MonoBehaviour 
{
	public Vector2 distanceRange, brightnessRange;
	public AnimationCurve brightnessCurve; 

	public float maxDistance = 30f;

	LensFlare myLensFlare;
	void Start()
	{
		if (UDPManager.isServer == true) Destroy(this);
		
		myLensFlare = this.gameObject.GetComponent<LensFlare>();
	}
	
	void Update()
	{
		float t = Mathf.InverseLerp(distanceRange.x, distanceRange.y, Vector3.Distance(this.transform.position, CombatManager._localPlayerMgr.hitbox.transform.position));
		
		myLensFlare.brightness = Mathf.Lerp(brightnessRange.y, brightnessRange.x, brightnessCurve.Evaluate(t));
	}
}
