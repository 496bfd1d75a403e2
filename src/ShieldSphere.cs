/*
 * Deploys a spherical slowing shield. Start starts DeployRoutine, which spawns nodeCount nodes one
 * at a time on a small sphere, sends each outward to the full radius, and only then turns the
 * shield's renderers and collider on. While the shield is active, Update eases the shader values
 * from their initial settings to values set by remaining health, and fades the damage flash that
 * OnServerDamage sets. On clients, an enemy local player inside the radius is slowed once per
 * entry, and an OnSlowPlayer call is queued to the deployer. KillDeployable halts deployment,
 * hides the shield and fades the nodes before the base removal runs.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class ShieldSphere : Deployable
{
    public Renderer shieldRenderer;
    public Renderer shieldRendererInside;
    public SphereCollider shieldCollider;
    public Material shieldMat;
    public GameObject sphereNodePrefab;
    public AnimationCurve nodeMoveCurve;
    public Texture2D[] noiseTextures;

    /// <summary>
    /// Each range is lerped from x at zero health to y at full health.
    /// </summary>
    public Vector2 fresnelStrengthRange;
    public Vector2 minTransparencyRange;
    public Vector2 fresnelBrightnessRange;
    public float initialfresnelStrength;
    public float initialMinTransparency;
    public float initialFresnelBrightness;

    /// <summary>
    /// nodeCount also splits deployDelay and deployDuration into per-node intervals. With the
    /// defaults that is 3/64 ≈ 0.047 s between spawns and 2/64 ≈ 0.031 s between move starts.
    /// </summary>
    public int nodeCount = 64;
    public float initialRadius = 3f;
    public float radius = 50f;
    public float deployDelay = 3f;
    public float deployDuration = 2f;
    /// <summary>
    /// Flash strength for _DamageHighlight. It is set to damageFlashVal on each hit and drops by
    /// 1/damageHighlightDuration per second, so the default 0.9 fades in about 0.18 s.
    /// </summary>
    private float damageVal;
    public float damageFlashVal = 0.9f;
    public float slowFactor = 0.6f;
    private int currentNoiseIndex;
    public float initializeDuration = 0.5f;
    public float damageHighlightDuration = 0.2f;
    public float maxNodeMoveDelay = 0.5f;
    public float nodeMoveDuration = 0.5f;

    private bool isInitialized;
    /// <summary>
    /// Runs from 0 past 1 over initializeDuration seconds. This class only ever sets isInitialized
    /// to true, so the blend plays on the first activation only.
    /// </summary>
    private float initializeTimer;
    public AnimationCurve initializationCurve;
    /// <summary>
    /// Latches after a slow so the slow and its RPC happen once per entry into the radius, not
    /// every frame.
    /// </summary>
    private bool localPlayerWasSlowed;

    private List<Transform> nodes;
    private Coroutine deployRoutine;
    /// <summary>
    /// Set by KillDeployable so running NodeMoveRoutine loops stop without snapping nodes outward.
    /// </summary>
    private bool isDying;

    /// <summary>
    /// Turning on resets the shader to its initial values with a full highlight of 1, which Update
    /// then blends away. Turning off only hides the renderers and collider.
    /// </summary>
    public void ToggleStatus(bool isOn)
    {
        if (isOn)
        {
            shieldMat.SetFloat("_FresnelStrength", initialfresnelStrength);
            shieldMat.SetFloat("_MinTransparency", initialMinTransparency);
            shieldMat.SetFloat("_FresnelBrightness", initialFresnelBrightness);
            shieldMat.SetFloat("_DamageHighlight", 1f);
            shieldRenderer.enabled = true;
            shieldRendererInside.enabled = true;
            shieldCollider.enabled = true;
            isActive = true;
        }
        else
        {
            shieldRenderer.enabled = false;
            shieldRendererInside.enabled = false;
            shieldCollider.enabled = false;
            isActive = false;
        }
    }

    private void UpdateVisualHealth()
    {
        // At 50 of 100 HP, for example, fresnel strength sits midway between
        // fresnelStrengthRange.x and .y.
        float healthFactor = currentHP / maxHP;
        shieldMat.SetFloat("_FresnelStrength", Mathf.Lerp(fresnelStrengthRange.x, fresnelStrengthRange.y, healthFactor));
        shieldMat.SetFloat("_MinTransparency", Mathf.Lerp(minTransparencyRange.x, minTransparencyRange.y, healthFactor));
        shieldMat.SetFloat("_FresnelBrightness", Mathf.Lerp(fresnelBrightnessRange.x, fresnelBrightnessRange.y, healthFactor));
        shieldMat.SetFloat("_DamageHighlight", damageVal);
    }

    public override void OnServerDamage(byte[] healthBytes)
    {
        base.OnServerDamage(healthBytes);


        // The base processes the health bytes first, so the recomputed visuals already use the new
        // currentHP.
        damageVal = damageFlashVal;

        UpdateVisualHealth();
    }

    public void SetRadius(float newRadius)
    {
        Transform t = shieldRenderer.transform;
        Vector3 scl = Vector3.one * newRadius;
        shieldRendererInside.transform.localScale = scl;
        t.localScale = scl;
        shieldCollider.radius = radius;
    }

    public override void Start()
    {
        // SetTeamColor also creates the material if it is missing, so whichever of the two runs
        // first makes it.
        if (shieldMat == null)
        {
            SetMat();
        }
        base.Start();
        // The handle is kept so KillDeployable can stop deployment partway.
        deployRoutine = StartCoroutine(DeployRoutine());
    }

    public override void SetUpForHighlight()
    {

    }

    private void SetMat()
    {
        // Both renderers share one material copy owned by this shield, so later SetFloat and color
        // changes affect the inner and outer surfaces together.
        shieldMat = new Material(shieldRenderer.material);
        shieldRendererInside.sharedMaterial = shieldMat;
        shieldRenderer.sharedMaterial = shieldMat;
    }

    public override void SetTeamColor()
    {
        if (shieldMat == null)
        {
            SetMat();
        }

        Color colorToSet = enemyColor;
        if (team == CombatManager._localPlayerMgr.playerTeam)
        {
            colorToSet = friendlyColor;
        }
        for (int i = 0; i < teamColorRenderers.Length; i++)
        {
            shieldMat.color = colorToSet;
        }
    }

    public void Deploy()
    {

    }

    public override void SetTeam(int newTeam)
    {
        base.SetTeam(newTeam);

        LayerManager.SetIgnoreTag(newTeam, shieldCollider);
    }

    //Each player calls this on the server if they're slowed (deployable's deployer receives this call)
    public void OnSlowPlayer()
    {
        if(myDeployer.weaponMgr.playerMgr.isMine)
        {
            hudElement.OnHighlight();
        }

        if (UDPManager.isServer == true)
        {
            var reward = new ScoringManager.RewardInput(myDeployer.weaponMgr.playerMgr.netSyncer, "ShieldSphereSlow", 1f);
            ScoringManager.GiveReward(reward);
        }
    }

    IEnumerator HudElementProgressRoutine()
    {
        // With the defaults the total is 3 + 2×2 + 0.5 = 7.5 s, so the HUD value rises by
        // deltaTime/7.5 per frame toward 1.
        float totalTime = deployDelay + deployDuration * 2f + nodeMoveDuration;
        float lerper = 0f;
        while (lerper < 1f)
        {
            hudElement.SetHealth(lerper);
            lerper += Time.deltaTime / totalTime;
            yield return null;
        }
    }

    public override void Update()
    {
        base.Update();

        if (isActive)
        {
            if (isInitialized == false)
            {
                // The targets are the health-based values, so damage taken during the blend
                // already shows.
                float toAmount = initializationCurve.Evaluate(initializeTimer);
                float healthFactor = currentHP / maxHP;
                shieldMat.SetFloat("_FresnelStrength", Mathf.Lerp(initialfresnelStrength, Mathf.Lerp(fresnelStrengthRange.x, fresnelStrengthRange.y, healthFactor), toAmount));
                shieldMat.SetFloat("_MinTransparency", Mathf.Lerp(initialMinTransparency, Mathf.Lerp(minTransparencyRange.x, minTransparencyRange.y, healthFactor), toAmount));
                shieldMat.SetFloat("_FresnelBrightness", Mathf.Lerp(initialFresnelBrightness, Mathf.Lerp(fresnelBrightnessRange.x, fresnelBrightnessRange.y, healthFactor), toAmount));
                shieldMat.SetFloat("_DamageHighlight", damageVal);
                initializeTimer += Time.deltaTime / initializeDuration;
                if (initializeTimer > 1f)
                {
                    isInitialized = true;
                }
            }
            else
            {
                UpdateVisualHealth();
            }
        }

        // Decays whether or not the shield is active, stopping at or just below zero.
        if(damageVal > 0f)
        {
            damageVal -= Time.deltaTime / damageHighlightDuration;
        }

        //Slow local player if conditions are met
        if(UDPManager.isServer == false)
        {
            if (isActive)
            {
                //Check for local player unslow
                if (localPlayerWasSlowed == true)
                {
                    // Leaving the radius clears the latch, so re-entering slows the player again.
                    if (Vector3.Distance(transform.position, CombatManager._localPlayerMgr.transform.position) > radius)
                    {
                        localPlayerWasSlowed = false;
                    }
                    //Check for local player slow
                }
                else if (team != CombatManager._localPlayerMgr.team
                    && Vector3.Distance(transform.position, CombatManager._localPlayerMgr.transform.position) < radius)
                {
                    localPlayerWasSlowed = true;
                    // Current velocity is scaled once; 20 units/s becomes 12 with slowFactor 0.6.
                    CombatManager._localPlayerMgr.SetSpecialVelocity(CombatManager._localPlayerMgr.currentVelocity * slowFactor);
                    myDeployer.QueueRemoteRPC(new Deployer.RemoteRPCInfo(id, "OnSlowPlayer"));
                }
            }
        }
    }

    private IEnumerator DeployRoutine()
    {
        float lerper = 0;

        if (myDeployer.weaponMgr.playerMgr.isMine)
        {
            StartCoroutine(HudElementProgressRoutine());
        }

        ToggleStatus(false);
        SetRadius(radius);
        nodes = new List<Transform>();
        Vector3[] nodePositions = PRIRITIX_Utilities.GetPointsOnSphere(nodeCount);
        // 1 and 2 are the friendly and enemy indices that ShieldSphereNode.SetColor accepts.
        int colorToSet = 1;
        if (CombatManager._localPlayerMgr.team != team)
        {
            colorToSet = 2;
        }

        float nodeSpawnFrequency = deployDelay / nodeCount;
        float[] moveDelays = new float[nodeCount];

        for (int i = 0; i < nodeCount; i++)
        {
            // Each node starts at its sphere point scaled by initialRadius, faces the shield's
            // center, and is parented to the shield.
            GameObject newNode = Instantiate(sphereNodePrefab, transform.position + (nodePositions[i] * initialRadius), Quaternion.identity) as GameObject;
            newNode.transform.LookAt(transform);
            newNode.transform.parent = transform;
            moveDelays[i] = UnityEngine.Random.Range(0f, maxNodeMoveDelay) / deployDuration;
            newNode.SendMessage("SetColor", colorToSet);
            nodes.Add(newNode.transform);

            yield return new WaitForSeconds(nodeSpawnFrequency);
        }

        float nodeMoveFrequency = deployDuration / nodeCount;

        for (int i = 0; i < nodeCount; i++)
        {
            // Moves overlap: a new node starts every nodeMoveFrequency while earlier nodes are
            // still travelling.
            StartCoroutine(NodeMoveRoutine(nodes[i], nodePositions[i]));
            yield return new WaitForSeconds(nodeMoveFrequency);
        }

        // Waits for the last node's travel before the shield turns on.
        yield return new WaitForSeconds(nodeMoveDuration);
        ToggleStatus(true);
    }

    private IEnumerator NodeMoveRoutine(Transform nodeToMove, Vector3 originPos)
    {
        float lerper = 0f;
        while (lerper < 1f && !isDying)
        {
            // Recomputed from the shield's current position each frame, with distance eased from
            // initialRadius to radius by nodeMoveCurve.
            nodeToMove.position = transform.position + (originPos * Mathf.Lerp(initialRadius, radius, nodeMoveCurve.Evaluate(lerper)));
            lerper += Time.deltaTime / nodeMoveDuration;
            yield return null;
        }
        if (isDying)
        {
            yield break;
        }
        // The last loop step can stop short of 1, so the node is snapped exactly onto radius.
        nodeToMove.position = transform.position + (originPos * radius);
    }

    public override void KillDeployable()
    {
        // The move coroutines were started separately, so stopping deployRoutine alone would not
        // halt them; isDying does.
        isDying = true;
        if (deployRoutine != null)
        {
            StopCoroutine(deployRoutine);
        }
        StartCoroutine(DeathRoutine());
    }

    private IEnumerator DeathRoutine()
    {
        // Hides the shield and leaves the damageable list before the nodes fade.
        ToggleStatus(false);
        CombatManager.RemoveNonPlayerDamageable(this);

        float nodeSpawnFrequency = deployDelay / nodeCount;
        float[] moveDelays = new float[nodeCount];

        // Only nodes already spawned are listed, so a shield killed mid-deploy fades just those.
        for(int i = 0; i < nodes.Count; i++)
        {
            nodes[i].gameObject.SendMessage("Die");
            yield return new WaitForSeconds(nodeSpawnFrequency);
        }

        // 0.75 s equals ShieldSphereNode's default transitionDuration, letting the last node's
        // fade finish.
        yield return new WaitForSeconds(0.75f);
        base.KillDeployable();
    }
}
