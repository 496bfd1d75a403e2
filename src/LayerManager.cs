/*
 * Holds static layer masks and layer indices for physics filtering, plus two helpers that tag a
 * collider so that one team's checks skip it. Each single mask is 1 shifted left by its paired
 * index, for example player 256 = 1<<8 with playerInt 8, and the composite masks OR the single
 * masks together.
 */
using UnityEngine;

public class LayerManager : MonoBehaviour {
	
	public static LayerMask defaultLayermask     = 1;
	public static int defaultLayer               = 0;
	
	/// <summary>
	/// -2147483648 is 1&lt;&lt;31, the sign bit, which matches defaultLayerIndoors 31. That makes
	/// zero cover layers 0 and 31.
	/// </summary>
	public static LayerMask zeroIndoors          = -2147483648;	
	public static int defaultLayerIndoors        = 31;
	
	public static LayerMask zero                 = defaultLayermask | zeroIndoors;

	public static LayerMask nonGrapple           = 32768;	
	
	public static LayerMask player               = 256;
	public static int playerInt                  = 8;
	
	public static LayerMask bulletBlocker        = 2048;
	public static int bulletBlockerInt           = 11;
	
	public static LayerMask specialGrapple       = 4096;	

	public static LayerMask spider               = 1024;
	public static int spiderInt                  = 10;
	
	public static LayerMask normGravZoneVolume   = 524288;
	public static int normGravZoneVolumeInt      = 19;

	public static LayerMask transitionTriggers   = 2097152;
	public static int transitionTriggersInt      = 21;

	public static LayerMask playerHitbox         = 4194304;
	public static int playerHitboxInt            = 22;
	
	public static LayerMask equipmentHitbox      = 536870912;
	public static int equipmentHitboxInt         = 29;

	public static LayerMask flag                 = 16777216;
	public static int flagInt                    = 24;
	
	public static LayerMask viewFov              = 33554432;
	public static int viewFovInt                 = 25;

	public static LayerMask deployerHitbox       = 1073741824;
	public static int deployerHitboxInt          = 30;

	/// <summary>
	/// Static initializers run in textual order, so these composites must stay below the masks they
	/// combine. A field declared later would still read its default 0 here.
	/// </summary>
	public static LayerMask bulletCollisions          = zero | bulletBlocker | spider | playerHitbox | equipmentHitbox;
	public static LayerMask bulletCollisionsWithoutDynamics = zero | bulletBlocker | spider ;
	public static LayerMask bulletCollisionsWithoutBlockers = zero | playerHitbox | equipmentHitbox | spider;	
	public static LayerMask levelGeometry             = zero | spider;
	public static LayerMask levelCollisions           = zero | spider;
	public static LayerMask hitboxes                  = playerHitbox | equipmentHitbox;
	
	/// <summary>
	/// Team 1 or team 2 gets its own ignore tag, and any other id resets the collider to
	/// "Untagged".
	/// </summary>
	public static void SetIgnoreTag(int teamId , Collider target) {
		
		if(teamId == 1) {
			target.tag = "IgnoreTeam1";
		} else if(teamId == 2) {
			target.tag = "IgnoreTeam2";
		} else {
			target.tag = "Untagged";
		}
		
	}
	
	/// <summary>
	/// Returns true only when the tag names the caller's own team. For example, tag IgnoreTeam2
	/// with myTeam 2 gives true and with myTeam 1 gives false, and any other tag gives false.
	/// </summary>
	public static bool CheckIfShouldIgnoreTeam(Collider target , int myTeam) {
		
		if(target.tag == "IgnoreTeam1") {
			
			if(myTeam == 1) {
				return true;
			} else {
				return false;
			}

		} else if(target.tag == "IgnoreTeam2") {
			
			if(myTeam == 2) {
				return true;
			} else {
				return false;
			}
			
		}
		return false;
	}

}
