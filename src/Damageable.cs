/*
 * Holds health, team colouring, a HUD nametag and material highlighting for any object that can be
 * hit, with virtual methods for subclasses. Initialize colours the object, registers a nametag
 * with the HUDManager on the object named _HUD, and snapshots materials so highlights can be
 * undone. Locally applied damage goes through OnLocalDamage, which scales by strength, applies
 * team rules, caps healing at maxHP and calls Die at zero. Networked damage arrives as bytes
 * through OnClientDamage and OnServerDamage. OnDestroy unregisters the object from CombatManager
 * and the HUD.
 */
using UnityEngine;

public class Damageable : MonoBehaviour {

    public bool isPainted;

    public int team;
    public Color friendlyColor, enemyColor;
    public Renderer[] teamColorRenderers;

    public string displayName;
    public float maxHP = 100;
    public float currentHP = 100;

    public bool hasNametag = true;
    public Transform nameTagAnchor;

    public Transform beamTargetOverride;
    /// <summary>
    /// Reading falls back to this object's transform when no override is set. Assigning goes
    /// through visualTransform, so it changes transformOverride, not beamTargetOverride.
    /// </summary>
    public Transform beamTarget
    {
        get
        {
            if (beamTargetOverride == null)
            {
                return transform;
            }
            else
            {
                return beamTargetOverride;
            }
        }
        set
        {
            visualTransform = value;
        }
    }

    public bool canBeHealed = true;

    public enum DamageableType { player, deployable, drone, projectile};
    public DamageableType myType;

    public Transform transformOverride;
    /// <summary>
    /// Returns transformOverride if set, otherwise this object's own transform.
    /// </summary>
    public Transform visualTransform
    {
        get
        {
            if (transformOverride == null)
            {
                return transform;
            }
            else
            {
                return transformOverride;
            }
        }
        set
        {
            transformOverride = value;
        }
    }

    public Renderer[] bodyRenderers;

    /// <summary>
    /// Remembers a renderer's material at construction so a highlight material can be swapped in
    /// and later undone. Reading Renderer.material gives the renderer its own material instance,
    /// and that instance is what gets restored.
    /// </summary>
    public class DefaultRendererState
    {

        public Renderer myRenderer;
        public Material myDefaultMaterial;

        public DefaultRendererState(Renderer MyRenderer)
        {
            myRenderer = MyRenderer;
            myDefaultMaterial = MyRenderer.material;
        }

        public void RevertToDefault()
        {
            myRenderer.material = myDefaultMaterial;
        }
        public void Highlight(Material highlightMat)
        {
            myRenderer.material = highlightMat;
        }


    }

    public DefaultRendererState[] defaultRendererStates;

    public UINameTag activeNameTag;
    public HUDManager hudMgr;

    /// <summary>
    /// When no body renderers are assigned, all child renderers are collected. This must run before
    /// EnableHighlight or DisableHighlight, which both index defaultRendererStates.
    /// </summary>
    public virtual void SetUpForHighlight()
    {
        if (bodyRenderers == null || bodyRenderers.Length == 0)
        {
            bodyRenderers = PRIRITIX_Utilities.GetChildRenderers(this.gameObject);
        }

        defaultRendererStates = new DefaultRendererState[bodyRenderers.Length];

        for (int i = 0; i < defaultRendererStates.Length; i++)
        {
            defaultRendererStates[i] = new DefaultRendererState(bodyRenderers[i]);
        }

    }
    public virtual void EnableHighlight(Material highlightMat)
    {
        for (int i = 0; i < defaultRendererStates.Length; i++)
        {
            defaultRendererStates[i].Highlight(highlightMat);
        }
    }
    public virtual void DisableHighlight()
    {
        for (int i = 0; i < defaultRendererStates.Length; i++)
        {
            defaultRendererStates[i].RevertToDefault();
        }
    }


    /// <summary>
    /// Needs CombatManager._localPlayerMgr for SetTeamColor and a scene object named _HUD with a
    /// HUDManager. The nametag bar starts at 100 whatever maxHP is.
    /// </summary>
    public virtual void Initialize()
    {

        if (beamTarget == null)
        {
            beamTarget = visualTransform;
        }

        SetTeamColor();

        hudMgr = GameObject.Find("_HUD").GetComponent<HUDManager>();

        if (hasNametag == true)
        {

            activeNameTag = hudMgr.RegisterNametag(this, UINameTag.HealthBarType.player);

            activeNameTag.UpdateHealthBar(100, 0);

            activeNameTag.team = team;

            activeNameTag.SetTeamColor();

        }
        SetUpForHighlight();

    }

    public virtual void Update()
    { }

    public virtual void SetTeamColor()
    {
        // Any team that differs from the local player's team gets enemyColor.
        Color teamColor = enemyColor;

        if (team == CombatManager._localPlayerMgr.playerTeam)
        {
            teamColor = friendlyColor;
        }

        for (int i = 0; i < teamColorRenderers.Length; i++)
        {
            // Setting material.color works on each renderer's own material instance, so other
            // objects sharing the material are not recoloured.
            teamColorRenderers[i].material.color = teamColor;
        }


    }

    //Exists on Damageable script for objects that don't need a reference to detailed netsyncer
    public virtual void OnLocalDamage(PlayerManager.DamageData newDamageData)
    {

        float passedDamage = newDamageData.damagePackage.playerDamage;
        // damageToText is computed separately from passedDamage and is the number shown in the
        // damage text.
        float damageToText = PRIRITIX_Utilities.GetVariableDamage(newDamageData, Damageable.DamageableType.player);

        // Predicts the HP change before falloff. With currentHP 80 and maxHP 100, a damage of 30
        // gives min(50, 100), a differential of 30 and damage text. A damage of -30 gives min(110,
        // 100), a differential of -20 and heal text.
        float healthDifferential = currentHP - Mathf.Min(currentHP - passedDamage, maxHP);

        // Damage text is shown only when the local player fired the shot.
        if (newDamageData.shooter == CombatManager._localPlayerMgr.netSyncer.id)
        {
            if (healthDifferential > 0)
            {
                HUDManager.DamageTextInfo myDamageTextInfo = new HUDManager.DamageTextInfo(transform.position, damageToText, HUDManager.DamageTextInfo.DamageTypes.player);
                CombatManager._localPlayerMgr.hudMgr.OnDamageText(myDamageTextInfo);
            }
            else if (healthDifferential < 0)
            {
                HUDManager.DamageTextInfo myDamageTextInfo = new HUDManager.DamageTextInfo(transform.position, damageToText, HUDManager.DamageTextInfo.DamageTypes.heal);
                CombatManager._localPlayerMgr.hudMgr.OnDamageText(myDamageTextInfo);
            }
        }

        // Falloff: with playerDamage 40, minDamageFactor 0.25 and strength 0.5, damage is Lerp(10,
        // 40, 0.5), which is 25.
        if (newDamageData.damagePackage.strength < 1)
        {
            passedDamage = Mathf.Lerp(newDamageData.damagePackage.minDamageFactor * newDamageData.damagePackage.playerDamage, newDamageData.damagePackage.playerDamage, newDamageData.damagePackage.strength);
        }

        // Indirect damage ignores teams. It hurts anyone, and negative values heal.
        if (newDamageData.shooter == -2) /// Indirect Damage
        { 
            if (passedDamage > 0)
            {
                currentHP = currentHP - passedDamage;
                if (currentHP <= 0)
                {
                    Die();
                }
            }
            else if (passedDamage < 0)
            {

                currentHP = Mathf.Min(currentHP - passedDamage, maxHP);
            }
            else
            {
                //Not damaged at all.
            }
        
        }
        else if (passedDamage > 0 && team != CombatManager._localPlayerMgr.playerTeam )
        {
            currentHP = currentHP - passedDamage;
            if (currentHP <= 0)
            {
                Die();
            }
        }
        else if (passedDamage < 0)
        {

            // Negative damage heals, capped at maxHP: 90 HP healed by 30 becomes 100.
            currentHP = Mathf.Min(currentHP - passedDamage, maxHP);
        }
        else
        {
            //Not damaged at all.
        }
        // Objects without a nametag skip the bar update.
        if (activeNameTag != null)
        {
            activeNameTag.UpdateHealthBar(currentHP, 0);
        }



    }

    /// <summary>
    /// Empty here. It is virtual, so a subclass can supply death handling.
    /// </summary>
    public virtual void Die()
    {



    }

    
    //Exists on Damageable script for objects that go through netsyncer before being damaged.
    public virtual void OnClientDamage(byte[] dmgBytes)
    {
        //dmgBytes is yet in form of DamageData struct - client and server haven't yet finished their struct update cycle.
        PlayerManager.DamageData passedData = (PlayerManager.DamageData)NetworkSerializer.dClass(dmgBytes, typeof(PlayerManager.DamageData));

        // Uses equipmentDamage, not playerDamage. The falloff result is cast to int, so 25.6
        // becomes 25. Only positive damage lowers HP, with no team check and no Die call here.
        float passedDamage = passedData.damagePackage.equipmentDamage;

        if ( passedData.damagePackage.strength < 1)
        {
            passedDamage = (int)Mathf.Lerp(passedData.damagePackage.minDamageFactor * passedData.damagePackage.equipmentDamage, passedData.damagePackage.equipmentDamage,  passedData.damagePackage.strength);
        }

        if (passedDamage > 0)
        {
            currentHP = currentHP - passedDamage;
            byte[] healthBytes = NetworkSerializer.sFloat(currentHP);
            if (currentHP <= 0)
            {
                //Server will figure out the Die Stuff.
            }
        }
        


    }
    public virtual void OnServerDamage(byte[] healthBytes)
    {
        // Replaces currentHP with the value sent in the bytes, with no clamping and no nametag
        // refresh.
        currentHP = NetworkSerializer.dFloat(healthBytes);
    }
    public virtual void OnDestroy()
    {

        // Contains is checked first, so objects that were never registered are skipped.
        if (CombatManager._damageables.Contains(this))
        {
            CombatManager._damageables.Remove(this);
        }
        // SendMessage calls RemoveNameTag on any component of _HUD, passing this object as the
        // argument.
        GameObject.Find("_HUD").SendMessage("RemoveNameTag", this);
    }
 
}
