/*
 * Every LateUpdate draws a two-point line from this object along its forward axis for distance
 * units. While the current challenge gate is active, it sets the pointer material's _GradientPower
 * from how closely this object faces its parent's forward. The CombatManager is looked up lazily
 * on "_Manager".
 */
using UnityEngine;

public class LineRendererPointer : MonoBehaviour {

	LineRenderer lineR;
	
	public float distance = 3;
	
	public AnimationCurve glowCurve;
	
	public Vector2 glowRange;
	
	public Renderer pointerR;
	
	CombatManager combatMgr;
	
	// Use this for initialization
	void Start () {
		
		lineR = GetComponent<LineRenderer>();
	}
	
	// Update is called once per frame
	void LateUpdate () {
		
		lineR.SetPosition( 0, transform.position );
		lineR.SetPosition( 1, transform.position + transform.forward * distance );
		
		if (combatMgr == null){
			combatMgr = GameObject.Find("_Manager").GetComponent<CombatManager>();
		}
		
		if ( combatMgr.challengeMgr != null ){
			if (combatMgr.challengeMgr.currentChallenge.gates[combatMgr.challengeMgr.currentChallenge.currentActiveGate].isCurrentlyActive){
				
				// 1 when facing the parent's forward and -1 when opposite; ShiftRange remaps this
				// before glowCurve is sampled.
				float dir = Vector3.Dot( transform.forward, transform.parent.forward );
				
				float shiftDot = PRIRITIX_Utilities.ShiftRange( 1, -1, dir, 0, 1 );
				
				float curveValue = glowCurve.Evaluate( shiftDot );
				
				float maxPower = glowRange.y;
				
				// Any challenge type other than the default caps the power at 4 instead of
				// glowRange.y.
				if ( combatMgr.challengeMgr.currentChallenge.challengeType != default(Challenge.ChallengeType) ){
					maxPower = 4;
				}
				
				float curvePower = Mathf.Lerp( glowRange.x, maxPower, curveValue );
				
				pointerR.material.SetFloat("_GradientPower", curvePower);
				
				
			}else{
				
				// When the gate is not active, a fixed power of 10 is used.
				pointerR.material.SetFloat("_GradientPower", 10 );
				
			}
		}
		
	}
}
