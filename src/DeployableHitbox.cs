/*
 * Handles the shootable shell around a deployable. The server turns its collider on when an enemy
 * player comes within maxActiveRange and mirrors that state to clients through the target
 * Deployable. A shader property fades between the idle value 1 and its default while active, and
 * it flashes back to 1 on each hit. Hits are passed on to the target Deployable.
 */
using UnityEngine;

public class DeployableHitbox : MonoBehaviour {
    public string shaderHitEffectProperty;
    float defaultFresnelVal;
    float hitEffectLerper;
    public float hitEffectFadeDuration = 0.75f;
    public float visibilityEffectDuration = 1f;
    public ParticleSystem hitEffectParticles;
    public Deployable target;
	public float maxActiveRange;
	
	bool isActive;
    void Start() {
        defaultFresnelVal = GetComponent<Renderer>().material.GetFloat(shaderHitEffectProperty);
        hitEffectLerper = 1f;
        GetComponent<Renderer>().material.SetFloat(shaderHitEffectProperty, 1f);
		
		// Starts with the collider off and isActive false until the range check or an RPC enables
		// it.
		isActive = GetComponent<Collider>().enabled = false;
    }

    float visibilityEffectLerper;
	
	void Update(){
		
		if(maxActiveRange > 0)
		{
         if(UDPManager.isServer == true)
         {
            // Team 1 faces team 2 and the reverse. Any other team leaves 0, which then matches
            // only players whose team is 0.
            int enemyTeam = 0;
            
            if(target.team == 1)
               enemyTeam = 2;
            else if(target.team == 2)
               enemyTeam = 1;
            
            bool shouldBeActive = false;
            
            for(int i = 0; i < CombatManager._players.Count; i++)
            {
               // One enemy within range of its aimPivot is enough to activate the hitbox.
               if(CombatManager._players[i].playerTeam == enemyTeam)
               if(Vector3.Distance(CombatManager._players[i].aimPivot.position,transform.position) < maxActiveRange)
               {
                  shouldBeActive = true;
                  break;
               }
            }
            
            // An RPC goes out only when the state changes, not every frame.
            if(shouldBeActive == true && isActive == false)
            {
               target.SyncHitboxState(true);
               EnableHitbox();
            }else if(shouldBeActive == false && isActive == true){

               
               target.SyncHitboxState(false);
               DisableHitbox();
            }
            
         }
		}
		
        // While active the property fades from 1 toward its default over hitEffectFadeDuration.
        // While inactive it climbs back to 1 and settles there.
        if (hitEffectLerper > 0 && isActive) {
            GetComponent<Renderer>().material.SetFloat(shaderHitEffectProperty, Mathf.Lerp(defaultFresnelVal, 1f, hitEffectLerper));
            hitEffectLerper -= Time.deltaTime / hitEffectFadeDuration;
            if (hitEffectLerper < 0f) {
                hitEffectLerper = 0f;
                GetComponent<Renderer>().material.SetFloat(shaderHitEffectProperty, defaultFresnelVal);
            }
        } else if (hitEffectLerper < 1f && !isActive) {
            GetComponent<Renderer>().material.SetFloat(shaderHitEffectProperty, Mathf.Lerp(defaultFresnelVal, 1f, hitEffectLerper));
            hitEffectLerper += Time.deltaTime / hitEffectFadeDuration;
            if (hitEffectLerper > 1f) {
                hitEffectLerper = 1f;
                GetComponent<Renderer>().material.SetFloat(shaderHitEffectProperty, 1f);
            }
        }
    }

    public void OnLocalDamage(PlayerManager.DamageData newDamage) {

		// Hits are ignored when a challengeMgr exists.
		if(target.myDeployer.weaponMgr.playerMgr.combatMgr.challengeMgr != null)
			return;
			
        // Gives the hit effect a random orientation on each hit.
        transform.localEulerAngles = Random.insideUnitSphere * 360;
        target.OnLocalDamage(newDamage);
        // Resetting to 1 restarts the fade from full effect, producing the hit flash.
        hitEffectLerper = 1f;

        if (!hitEffectParticles.isPlaying)
            hitEffectParticles.Play();
    }
   
   public void EnableHitbox(){
      isActive = GetComponent<Collider>().enabled = true;
      // Enabling starts the fade from full effect.
      hitEffectLerper = 1;
   }
   
   public void DisableHitbox(){
      isActive = GetComponent<Collider>().enabled = false;
   }

}
