/*
 * Runs a spinning gem that, while active, sends a strength-scaled healPackage through
 * OnClientDamage to every Damageable within healRange. Only the server picks targets and sends
 * packages; it does this in Update by rebuilding the target list every frame. It turns healing on
 * when any target is below max HP and off when none is or no target is in range. StartHealing and
 * StopHealing queue RPCs addressed by the flag's netSyncer id, so SetNetsyncerId must run before
 * healing begins. Activate and Deactivate scale the gem in and out through coroutines, and the
 * intermission state deactivates it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HealGem : MonoBehaviour
{
    private bool isHealing;
    /// <summary>
    /// Its netSyncer id addresses the particle RPCs, and it stays null until SetNetsyncerId is
    /// called.
    /// </summary>
    private Flag myFlagStandFlag;//to sync the particles
    public List<Damageable> currentTargets;
    /// <summary>
    /// This is a ramp from 0 to 1 that feeds healRateCurve, and it resets to 0 whenever healing
    /// starts or stops.
    /// </summary>
    private float currentHealStrength;
    public float rotationSpeed = 200;
    public float healRange = 100.0f;
    public float interruptRange = 200.0f;
    public float healTick = 0.25f;
    public Vector2 healRate = Vector2.zero;
    public AnimationCurve activationCurve;
    public bool isActive;
    public int currentTargetTeam = -1;
    public AnimationCurve healRateCurve;
    public Equippable.DamagePackage healPackage;
    public float timeToFullHealRate = 1.5f;
    public float activationDuration = 0.25f;
    public ParticleSystem healParticles;
    public ParticleSystem activeParticles;
    public Renderer myRenderer;
    private float tickTimer;

    public void SetNetsyncerId(Flag newFlag)
    {
        myFlagStandFlag = newFlag;
    }

    void Start()
    {
        currentTargets = new List<Damageable>();
        // The gem starts hidden with scale zero and waits for Activate.
        Deactivate();
    }

    void StartHealing()
    {
        isHealing = true;
        healParticles.Play();
        currentHealStrength = 0;
        NetworkTrafficManager.QueueRPCUpdateForClients(myFlagStandFlag.netSyncer.id, "OnRelayTurnOnHealParticles");
    }

    void StopHealing()
    {
        isHealing = false;
        healParticles.Stop();
        currentHealStrength = 0;
        NetworkTrafficManager.QueueRPCUpdateForClients(myFlagStandFlag.netSyncer.id, "OnRelayTurnOffHealParticles");
    }

    public void NetworkTurnOnHealParticles()
    {
        healParticles.Play();
    }

    public void NetworkTurnOffHealParticles()
    {
        healParticles.Stop();
    }

    void OnEnable()
    {
        CombatManager.OnMatchStatusChanged += OnGameStateChanged;
    }


    void OnDisable()
    {
        CombatManager.OnMatchStatusChanged -= OnGameStateChanged;
    }

    void OnGameStateChanged(CombatManager.GameState newGameState)
    {
        if (newGameState == CombatManager.GameState.intermission)
        {
            Deactivate();
        }
    }

    void Update()
    {
        if (isActive)
        {
            // The spin runs on every instance, so clients see the gem rotate without any network
            // traffic.
            transform.Rotate(Vector3.forward * rotationSpeed * Time.deltaTime);

            if (UDPManager.isServer == true)
            {
                //clear out current targets
                currentTargets.Clear();
                // Every damageable counts regardless of team, and the distance must be strictly
                // under healRange.
                for (int i = 0; i < CombatManager._damageables.Count; i++)
                {
                    if (Vector3.Distance(transform.position, CombatManager._damageables[i].transform.position) < healRange)
                    {
                        currentTargets.Add(CombatManager._damageables[i]);
                    }
                }

                if (currentTargets.Count > 0)
                {
                    bool canHeal = false;
                    bool hasInterrupt = false;

                    for (int i = 0; i < currentTargets.Count; i++)
                    {
                        if (currentTargets[i].currentHP < currentTargets[i].maxHP)
                        {
                            canHeal = true;
                        }
                    }

                    // Healing starts once any target is damaged, and it stops when all targets are
                    // at or above maxHP.
                    if (isHealing == false && hasInterrupt == false && canHeal == true)
                    {
                        StartHealing();
                    }
                    else if ((isHealing == true && hasInterrupt == true) || (isHealing == true && canHeal == false))
                    {
                        StopHealing();
                    }
                }
                else if (isHealing == true) //no damageables
                {
                    StopHealing();
                }

                if (isHealing)
                {
                    tickTimer += Time.deltaTime;
                    // For example, with timeToFullHealRate 1.5 and 0.25 s frames, each frame adds
                    // about 0.167, so strength reaches 1 after six frames (1.5 s). The clamp then
                    // holds it at 1.
                    currentHealStrength += Time.deltaTime / timeToFullHealRate;
                    currentHealStrength = Mathf.Clamp01(currentHealStrength);

                    // The comparison is strict, so with healTick 0.25 and 0.1 s frames a tick
                    // fires on the third frame (0.3). The timer then resets to 0, which drops the
                    // 0.05 overshoot.
                    if (tickTimer > healTick)
                    {
                        // The shared healPackage is overwritten before each tick, so each target
                        // gets the strength for the current ramp point.
                        healPackage.strength = healRateCurve.Evaluate(currentHealStrength);
                        PlayerManager.DamageData data = new PlayerManager.DamageData(healPackage, -1);
                        
                        for (int i = 0; i < currentTargets.Count; i++)
                        {
                            // Each target receives its own serialized copy of the same data.
                            currentTargets[i].OnClientDamage(NetworkSerializer.sClass(data, typeof(PlayerManager.DamageData)));
                        }

                        tickTimer = 0.0f;
                    }
                }
            }
        }
    }

    public void Activate()
    {
        isActive = true;
        // This stops a running DeactivateRoutine so it cannot keep shrinking the gem while it
        // grows.
        StopAllCoroutines();
        StartCoroutine(ActivateRoutine());
    }

    public void Deactivate()
    {
        isActive = false;
        if (isHealing)
        {
            StopHealing();
        }
        StartCoroutine(DeactivateRoutine());
    }

    IEnumerator ActivateRoutine()
    {
        myRenderer.enabled = true;
        transform.localScale = Vector3.zero;
        float lerper = 0.0f;
        // The curve is read before lerper advances, so the loop may never reach 1 exactly; the
        // assignment after the loop snaps the scale to full size.
        while (lerper < 1)
        {
            transform.localScale = Vector3.one * activationCurve.Evaluate(lerper);
            lerper += Time.deltaTime / activationDuration;
            yield return null;
        }

        transform.localScale = Vector3.one;
        activeParticles.Play();
    }

    IEnumerator DeactivateRoutine()
    {
        activeParticles.Stop();
        healParticles.Stop();

        transform.localScale = Vector3.one;
        float lerper = 0.0f;
        while (lerper < 1)
        {
            // This mirrors the grow, shrinking by one minus the curve value until scale is forced
            // to zero and the renderer is hidden.
            transform.localScale = Vector3.one *(1.0f - activationCurve.Evaluate(lerper));
            lerper += Time.deltaTime / activationDuration;
            yield return null;
        }

        transform.localScale = Vector3.zero;
        myRenderer.enabled = false;
        activeParticles.Stop();
        healParticles.Stop();
    }

}
