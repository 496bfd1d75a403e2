/*
 * Runs one pilot in a networked match. It keeps the pilot's health and soft damage, team colours,
 * death and respawn flow, and a movement state machine that switches among zero gravity, ground
 * gravity, spider-surface walking and the transitions between them. Update, FixedUpdate and
 * LateUpdate dispatch on currentPlayerState, and only the owning instance (isMine) simulates
 * movement; other copies replay state flags pushed to them. Network messages arrive as byte arrays
 * in methods named by string: clients send to the server with QueueLocalRPCUpdate, and the server
 * relays to every client with QueueRPCUpdateForClients. UDPManager.isServer is true on the server,
 * false on a client and null offline, and most handlers branch on it. Damage goes from
 * OnLocalDamage to the server's OnClientDamage, or to SimulateOnlineDamageLocally when offline,
 * which hands authoritative health back through OnServerDamage and OnServerSoftDamage.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ProtoBuf;

/// <summary>
/// Inherits from Damageable, and several members used here come from that base rather than being
/// declared in this class: team, displayName, currentHP, hudMgr, activeNameTag, isPainted and
/// Initialize. The damage entry points OnLocalDamage, OnClientDamage and OnServerDamage override
/// base members, as does OnDestroy.
/// </summary>
public class PlayerManager : Damageable 
{


    /// <summary>
    /// Wire format for a hit-direction marker. The source position is split into three plain floats
    /// so the protobuf serializer can carry it. SkipConstructor means a deserialized instance gets
    /// its fields straight from the stream without running the constructor. OnClientDamage fills
    /// damageFactor with health lost divided by 100, so a 32-point hit sends 0.32.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class DamageIndicatorPackage
    {
        [ProtoMember(1)]
        public float sourceX;
        [ProtoMember(2)]
        public float sourceY;
        [ProtoMember(3)]
        public float sourceZ;
        [ProtoMember(4)]
        public float damageFactor;

        /// <summary>
        /// Rebuilds the world position from the three serialized floats on the receiving side.
        /// </summary>
        public Vector3 sourcePos
        {
            get { return new Vector3(sourceX, sourceY, sourceZ); }
        }

        public DamageIndicatorPackage (Vector3 SourcePos, float DamageFactor)
        {
            sourceX = SourcePos.x;
            sourceY = SourcePos.y;
            sourceZ = SourcePos.z;
            damageFactor = DamageFactor;
        }
    }

    /// <summary>
    /// Pairs a damage package with the owner id of whoever caused it. Comparing shooter with
    /// netSyncer.owner is how self-inflicted damage, such as boost cost, is recognised and turned
    /// into soft damage.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class DamageData
    {
        [ProtoMember(1)]
        public Equippable.DamagePackage damagePackage;
        [ProtoMember(2)]
        public int shooter;

        public DamageData( Equippable.DamagePackage DamagePackage, int Shooter)
        {
            damagePackage = DamagePackage;
            shooter = Shooter;
        }
    }


    /// <summary>
    /// Shared across all players and rebuilt from scratch on every ready-status change, so it
    /// always reflects the current _players list rather than a running tally.
    /// </summary>
    public static int readyCount = 0;

    /// <summary>
    /// Removes the player from both static CombatManager lists before destroying the object, so
    /// later iteration over those lists never reaches a destroyed player. OnDestroy also removes it
    /// from _players, guarded by a Contains check.
    /// </summary>
    public void DestroySelfForServer()
    {
        CombatManager._players.Remove(this);
        CombatManager._damageables.Remove(this);
        Destroy(gameObject);
    }

    /// <summary>
    /// Of these burst values, this class reads only burstMoveSpeedValue,
    /// burstNormBoostStrengthValue and burstZeroBoostStrengthValue. It reads them through localVal,
    /// as the planar walking speed cap and the ground and zero-g boost strengths.
    /// </summary>
    public BurstManager.BurstFloat burstDefenseModifier;
    public BurstManager.BurstFloat burstMoveSpeedValue;
    public BurstManager.BurstFloat burstThrustStrengthValue;
    public BurstManager.BurstFloat burstSpiderJumpStrengthValue;
    public BurstManager.BurstFloat burstNormBoostStrengthValue;
    public BurstManager.BurstFloat burstZeroBoostStrengthValue;
    public BurstManager.BurstFloat burstWeaponSwitchSpeedModifier;

    /// <summary>
    /// NormGravMovement stops adding gravity once the downward speed along transform.up reaches
    /// this value, which caps the fall speed at 100.
    /// </summary>
    public float terminalVelocity = 100;
    /// <summary>
    /// Multiplies velocity once per fixed step while inputStop is held in zero-g. At 0.9 per step,
    /// ten steps leave about 35% of the starting speed.
    /// </summary>
    public float brakeStrength = .90f;
    public int currentHealth = 100;
    public int maxHealth = 100;
    /// <summary>
    /// Recovery time for self-inflicted soft damage is the soft amount times this factor, so 20
    /// soft damage takes 2 seconds to drain.
    /// </summary>
    public float selfSoftDamageCooldownFactor = .1f;

    /// <summary>
    /// Cleared by RespawnCooldown for five seconds after a death, and OnClientDamage ignores all
    /// hits while it is false.
    /// </summary>
    public bool canDamage = true;
    /// <summary>
    /// Counted down each frame by RespawnRoutine. respawnDelay is used only for console suicide,
    /// which doubles it.
    /// </summary>
    public float respawnCooldown = 5;
    public float respawnDelay = 5;

    /// <summary>
    /// Held-state input flags, read each frame by the movement, thrust and audio code. The ...Down
    /// set below acts as press edges and the ...Up set as release edges.
    /// </summary>
    [HideInInspector]
    public float inputMouseX, inputMouseY;

    [HideInInspector]
    public bool inputMoveForward;
    [HideInInspector]
    public bool inputMoveBackward;
    [HideInInspector]
    public bool inputMoveLeft;
    [HideInInspector]
    public bool inputMoveRight;
    [HideInInspector]
    public bool inputMoveUp;
    [HideInInspector]
    public bool inputMoveDown;
    [HideInInspector]
    public bool inputRollLeft;
    [HideInInspector]
    public bool inputRollRight;
    [HideInInspector]
    public bool inputSpinning;
    [HideInInspector]
    public bool inputStop;
    [HideInInspector]
    public bool inputToggleSpider;
    [HideInInspector]
    public bool inputPrimaryFire;
    [HideInInspector]
    public bool inputSecondaryFire;

    [HideInInspector]
    public bool inputMoveForwardDown;
    [HideInInspector]
    public bool inputMoveBackwardDown;
    [HideInInspector]
    public bool inputMoveLeftDown;
    [HideInInspector]
    public bool inputMoveRightDown;
    [HideInInspector]
    public bool inputMoveUpDown;
    [HideInInspector]
    public bool inputMoveDownDown;
    [HideInInspector]
    public bool inputRollLeftDown;
    [HideInInspector]
    public bool inputRollRightDown;
    [HideInInspector]
    public bool inputSpinningDown;
    [HideInInspector]
    public bool inputStopDown;
    [HideInInspector]
    public bool inputToggleSpiderDown;
    [HideInInspector]
    public bool inputPrimaryFireDown;
    [HideInInspector]
    public bool inputSecondaryFireDown;
    [HideInInspector]
    public bool inputToggleBurstDown;

    [HideInInspector]
    public bool inputMoveForwardUp;
    [HideInInspector]
    public bool inputMoveBackwardUp;
    [HideInInspector]
    public bool inputMoveLeftUp;
    [HideInInspector]
    public bool inputMoveRightUp;
    [HideInInspector]
    public bool inputMoveUpUp;
    [HideInInspector]
    public bool inputMoveDownUp;
    [HideInInspector]
    public bool inputRollLeftUp;
    [HideInInspector]
    public bool inputRollRightUp;
    [HideInInspector]
    public bool inputSpinningUp;
    [HideInInspector]
    public bool inputStopUp;
    [HideInInspector]
    public bool inputToggleSpiderUp;
    [HideInInspector]
    public bool inputPrimaryFireUp;
    [HideInInspector]
    public bool inputSecondaryFireUp;

    public ParticleSystem movementParticles;

    /// <summary>
    /// Lets ExecuteRespawn call ResyncLoadout exactly once, on the first respawn after netSyncer
    /// exists.
    /// </summary>
    private bool needsLoadoutResync = true;

    /// <summary>
    /// Soft damage is temporary. UpdateSoftDamage drains it linearly over
    /// currentSoftDamageRecoveryTime, but any real damage taken in the meantime converts the
    /// remaining soft amount into permanent health loss.
    /// </summary>
    [HideInInspector] public float currentSoftDamage;
    [HideInInspector] public float currentSoftDamageRecoveryTime;

    public LoadoutManager loadoutMgr;

    /// <summary>
    /// The velocity the code treats as authoritative. MovePlayer pushes it into the Rigidbody every
    /// fixed step, and OnCollisionEnter and OnCollisionStay copy the physics-resolved velocity back
    /// into it.
    /// </summary>
    [HideInInspector] public Vector3 currentVelocity = Vector3.zero;
    public TextMesh healthTextMesh;

    public BurstManager burstMgr;

    public ParticleSystem hitConfirmParticles;

    [HideInInspector]
    public bool isMine = true;

    public Transform waypointPointer;


    /// <summary>
    /// When true, CheckForTransition only records the new position. This stops a teleport from
    /// being read as a linecast through every trigger between the old and new spots.
    /// </summary>
    [HideInInspector]
    public bool hasBeenManuallyMoved = false;

    /// <summary>
    /// Vector3.zero doubles as "no previous position yet", so CheckForTransition's first call only
    /// records.
    /// </summary>
    Vector3 lastPosForTransitionCheck = Vector3.zero;

    public Material normalMat;
    public Material highlightMat;
    public Renderer headlight;
    public LensFlare flare, flare2;
    public int playerTeam = 0;
    public GameObject flareOccluder;
    public bool isReady;
    /// <summary>
    /// Team chosen by the local pilot, shared by every PlayerManager. 0 means no team has been
    /// chosen yet, which shows the team-select screen and sets how SetTeam colours every other
    /// player.
    /// </summary>
    public static int localPlayerTeam = 0;

    public TimestepSmoother smoother;
    public GameObject deathEffectPrefab;
    public AudioClip[] damageSfxs;
    public AudioClip playerDeathSfx;
    public RespawnLocation[] respawnsTeam1;
    public RespawnLocation[] respawnsTeam2;
    public RenderTexture gameplayRenderTexture;
    public CameraComposer cameraComposer;
    public Camera deathCam;
    public Camera hudCam;
    public Camera viewCam;
    public Camera normCam;
    public Camera fovCam;
    public Camera skyboxCam;
    public CombatManager combatMgr;
    public AudioListener playerAudiolistener;
    public AudioListener deadAudioListener;
    /// <summary>
    /// False until the first RespawnRoutine, which skips placing the death camera behind the player
    /// on that first run.
    /// </summary>
    bool hasSpawned;
    /// <summary>
    /// Set in OnSpawn. Death pays the whole seconds alive since then as AutoIncome.
    /// </summary>
    public float lastSpawnTime;

    void Awake()
    {
        // A horizontal, up-facing plane at height 1000. ZeroGravRoll's auto-level raycasts against
        // it to judge which way is up.
        groundPlane = new Plane(Vector3.up, Vector3.up * 1000);

        // Remote copies initialise here. SetName also calls Initialize later if no name tag exists
        // yet.
        if (!isMine)
            Initialize();
    }

    public string pilotName;
    public PlayerHitbox hitbox;

    public float movementParticleSpeedSmoother = 1;
    public Vector2 movementParticleSpeedRange;
    public float movementParticleEmissionRateMax;

    void Start()
    {
        // A local pilot starts teamless, so RespawnRoutine shows the pre-game screen and waits
        // until the server assigns a team.
        if (isMine)
            localPlayerTeam = 0;


        // No FixedUpdate, LateUpdate or Update branch handles kinematic, and the external-force
        // methods ignore input in it. The player stays motionless until a transition method
        // changes the state.
        currentPlayerState = PlayerState.kinematic;


        // The waypoint pointer is hidden here; no other code in this class turns it back on.
        waypointPointer.gameObject.SetActive(false);

        // Applies the saved master volume to all audio. ExecuteRespawn reapplies it on every
        // respawn.
        AudioListener.volume = ConfigManager.ReadFloat("Audio", "Volume");

        SetUpRenderTexture();

        // Find the manager, this script runs on all players, locally, and on the server.
        combatMgr = GameObject.Find("_Manager").GetComponent<CombatManager>();

        netSyncer = GetComponent<NetSyncer>();

        // Detaching the boost effect lets BoostAnimation place it in world space at the aim pivot,
        // so it stays behind instead of travelling with the ship.
        boostEffectT.parent = null;
        boostEffectT.gameObject.SetActive(false);

        if ( currentPlayerState == PlayerState.NormGrav )
            loopAudioSrc.clip = movementGround;
        else if ( currentPlayerState == PlayerState.ZeroGrav )
            loopAudioSrc.clip = movementZeroG;

        // Default gravity points straight down. CheckForTransition replaces it with the
        // gravityDirection of any GravityTransition the player enters.
        currentGravityDirection = -Vector3.up;

        if ( isMine )
        {
            // don't show flag emission on local player
            flare.enabled = false;
            flare2.enabled = false;
            flareOccluder.SetActive( false );

            UpdateMouseSensitivity();
            // Anchors the first point of the jump-charge line at its start transform.
            chargeBarLineRenderer.SetPosition( 0, chargeBarStart.position );


            // The owner hears its own ship without 3D panning.
            FixLocalAudioSources();

            // Publishes this burst manager as the static local one so other code can reach it
            // without a player reference.
            BurstManager._localBurstManager = burstMgr;

        }
        else
        {
            movementParticles.Stop(); // don't show local movement particles on remotes

            // In a challenge, remote players are marked painted and cannot be hit, because their
            // hitbox collider is turned off.
            if ( combatMgr.challengeMgr != null )
            {
                hitbox.collider.enabled = false;
                isPainted = true;
            }
            // Remote copies never block the local ship physically. SetTeam turns the collider back
            // on only for enemies, or for everyone when running as the server.
            physicalCollider.enabled = false;

        }

        // Loads and validates the roll speed before the first ZeroGravRoll can use it.
        SetRollSpeed();

        RefreshHealthDisplay();
    }

    /// <summary>
    /// Setting spatialBlend to 0 makes every child AudioSource fully two-dimensional, so the owner
    /// hears its own engine and effects at constant volume and pan wherever the camera sits.
    /// </summary>
    void FixLocalAudioSources()
    {
        AudioSource[] sources = gameObject.GetComponentsInChildren<AudioSource>();
        for ( int i = 0; i < sources.Length; i++ )
            sources[i].spatialBlend = 0;
    }

    public void UpdateMouseSensitivity()
    {
        // Without the legacy key, one scalar sensitivity is used and dynamicSensitivityXY is
        // zeroed; ProcessMouseInput treats a zero vector as "use the scalar". With the key, both
        // axes get the same configured value, and if that value is 0 the zero vector sends it back
        // to the scalar path.
        if ( !PlayerPrefs.HasKey ("dynamicSensitivityY") )
        {
            dynamicSensitivity = ConfigManager.ReadFloat( "Controls", "MouseSensitivity" );
            dynamicSensitivityXY = Vector2.zero;
        }
        else
        {
            // legacy, split sensitivity
            Debug.LogWarning( "Separate XY sensitivity is depreciated" );
            dynamicSensitivityXY = Vector2.one * ConfigManager.ReadFloat( "Controls", "MouseSensitivity" );
        }
        // The input mode is read from PlayerPrefs rather than ConfigManager, and ProcessMouseInput
        // branches on it every frame.
        mouseInputMode = PlayerPrefs.GetInt("MouseMode");
    }

    #region INPUT

    // returns true if the player is in spider mode (grounded, spider, or transitional), false if zero g or zerotonormg
    bool IsSpiderMode ()
    {
        if ( currentPlayerState == PlayerState.NormGrav ||
            currentPlayerState == PlayerState.Spider ||
            currentPlayerState == PlayerState.ZeroGravToNormGrav ||
            currentPlayerState == PlayerState.ZeroGravToSpider )
            return true;
        return false;
    }


    /// <summary>
    /// Sets the roll speed.
    /// </summary>
    public void SetRollSpeed()
    {
        // Values outside the range (0, 20] are treated as invalid, and the default is written back
        // to the config so the fix persists. For example 0 or 25 become 5, while 20 is kept.
        rollSpeed = ConfigManager.ReadFloat ("Controls", "RollSpeed");
        if ( rollSpeed <= 0 || rollSpeed > 20 )
        {
            ConfigManager.WriteFloat( "Controls", "RollSpeed", 5.0f );
            rollSpeed = 5;
        }
    }


    #endregion INPUT

    #region HEALTH
    /// <summary>
    /// A positive delta raises health. Unlike the damage paths, this does not clamp to 0..100.
    /// </summary>
    public void UpdateHealth(int delta)
    {
        currentHealth += delta;
        RefreshHealthDisplay();
    }

    public void SetHealth (int newHealth)
    {
        // Sets health outright, without the 0..100 clamp the damage paths use, then refreshes the
        // HUD.
        currentHealth = newHealth;
        RefreshHealthDisplay();
    }

    /// <summary>
    /// Refreshes the health display -- updates hud element if local.
    /// </summary>
    public void RefreshHealthDisplay ()
    {
        // Only the owner has a HUD health bar. Remote players show their health on the name tag,
        // updated in OnServerDamage and UpdateSoftDamage.
        if ( isMine )
        {
            hudMgr.UpdateHealthDisplay( currentHealth, currentSoftDamage);
        }
    }


    #endregion HEALTH

    #region PLAYERMANAGER


    public void SetTeamFromServer (byte[] newTeamBytes)
    {
        // The flag is dropped before the team value is inspected, so even a team-0 message makes
        // the player let go of a carried flag.
        BroadcastDropFlag();
        // The team arrives as a serialized int. 0 means not ready and ends processing; any other
        // value is applied in one of two ways, local or remote.
        int team = NetworkSerializer.dInt( newTeamBytes );

        if ( team == 0 ) // not ready
            return;

        else if ( isMine )	// local, change team
            JoinTeamLocally( team );
        else					// remote, 
            SetTeam( team );

    }

    /// <summary>
    /// Sets isReady to true and never clears it. It updates the local ready text, then sends the
    /// new value to the server, whose copy handles it in OnClientUpdateReadyStatus.
    /// </summary>
    public void ToggleReadyStatus ()
    {
        isReady = true;
        combatMgr.SendMessage( "UpdateReadyStatusText" );
        // relay to server
        NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "OnClientUpdateReadyStatus", NetworkSerializer.sBool( isReady ) );
    }

    /// <summary>
    /// Runs on the receiving copy with the decoded flag. wasReady is captured first so the
    /// announcement fires only on a not-ready to ready change, not on repeats.
    /// </summary>
    public void OnClientUpdateReadyStatus (byte[] readyBytes)
    {
        bool wasReady = isReady;
        isReady = NetworkSerializer.dBool( readyBytes );

        combatMgr.SendMessage( "UpdateScores" );

        // Recounts from zero across all players, so duplicate or repeated messages cannot inflate
        // the count.
        readyCount = 0;
        for ( int i = 0; i < CombatManager._players.Count; i++ )
        {
            if ( CombatManager._players[i].isReady == true )
                readyCount++;
        }


        // just became ready, alert everyone
        if ( isReady && !wasReady )
        {
            // The denominator is the larger of the player count and the configured minimum. With 3
            // players and a minimum of 4, the text reads "3/4 ready".
            string message = displayName + " has readied up. " + readyCount + "/" + Mathf.Max( CombatManager._players.Count, ConfigManager.ReadInt( "Server", "MinimumPlayersToStart" ) ) + " ready.";

            NetworkTrafficManager.QueueRPCUpdateForClients( 0, "EventNotification", NetworkSerializer.sString( message ) );
            combatMgr.GlobalAlert( message );
        }

        // Both conditions must hold. With a minimum of 4 and 5 players, 4 ready players are not
        // enough; all 5 must be ready. With 3 players and a minimum of 4, the match never starts.
        if ( readyCount >= ConfigManager.ReadInt("Server", "MinimumPlayersToStart") && readyCount >= CombatManager._players.Count )
        {
            combatMgr.AttemptToBeginMatch();
        }
    }

    /// <summary>
    /// Applies a team number to this player and recolours it as friend or foe from the local
    /// pilot's point of view. Both playerTeam and the inherited team field are kept equal.
    /// </summary>
    public void SetTeam ( int newTeam )
    {
        playerTeam = newTeam;
        team = newTeam;


        // check if this is a friendly or enemy, set us to the approp. mat.
        bool isFriendly = false;
        // Before the local pilot has picked a team (0), team 1 is shown as friendly and every
        // other team as enemy. After that, a player is friendly only if its team matches
        // localPlayerTeam; for example, local team 2 sees team 1 as enemy.
        if(localPlayerTeam == 0)
        {
            if(newTeam == 1)
            {
                isFriendly = true;
            }
            else
            {
                isFriendly = false;
            }
        }
        else if ( localPlayerTeam == newTeam )
            isFriendly = true;
        else
            isFriendly = false;

        if ( isFriendly )
        {
            headlight.material.color = CombatManager._friendlyColor;
            flare2.color = CombatManager._friendlyColor;
			flare.color = CombatManager._friendlyColor;
            
            // The argument passed to OnTeamChange is friendliness, 1 for friend and 2 for enemy,
            // not the player's actual team number.
            burstMgr.burstEnableParticles.OnTeamChange( 1 );
        }

        else
        {
            headlight.material.color = CombatManager._enemyColor;
            flare2.color = CombatManager._enemyColor;
			flare.color = CombatManager._enemyColor;
			
            burstMgr.burstEnableParticles.OnTeamChange( 2 );
        }

        // don't show flag emission on local player
        if ( isMine )
        {
            flare.enabled = false;
            flare2.enabled = false;
            flareOccluder.SetActive( false );
        }
        else
        {
            flare.enabled = true;
            flare2.enabled = true;
            flareOccluder.SetActive( true );

            // On clients, friendly remote ships lose both colliders so teammates pass through each
            // other and cannot be hit. The server keeps every collider on so it can still resolve
            // all hits.
            if ( isFriendly && UDPManager.isServer == false )
            {
                physicalCollider.enabled = false;
                hitbox.collider.enabled = false;

            }
            else
            {
                physicalCollider.enabled = true;
                hitbox.collider.enabled = true;

            }
 
        }

        // The name tag, if one exists, copies the new team and recolours to match.
        if ( activeNameTag != null )
        {
            activeNameTag.team = this.team;
            activeNameTag.SetTeamColor();
        }
    }

    public void JoinTeamLocally ( int newTeam )
    {
        // The static local team must be set before the loop below, because SetTeam on every player
        // compares against it to choose friend or foe colours.
        localPlayerTeam = newTeam;
        this.team = newTeam;
        this.playerTeam = newTeam;


        // Re-runs SetTeam for every known player, including this one, so all colours flip to the
        // newly chosen side.
        for ( int i = 0; i < CombatManager._players.Count; i++ )
        {
            PlayerManager p = CombatManager._players[i];
            p.SetTeam( p.playerTeam );
        }

        // Once the team is confirmed, the loadout is applied and a respawn cycle begins.
        loadoutMgr.ChangeLoadout();
        StartCoroutine( RespawnRoutine() );

        // request flag colors, now that we've confirmed our team w/ the server
        GameObject.Find( "_Manager" ).SendMessage( "SetFlagColors" );
        GameObject.Find( "_HUD" ).SendMessage( "SetFieldIconColors" );
        GameObject.Find( "_Manager" ).SendMessage( "SetStageIcons" );
        GameObject.Find( "_Manager" ).SendMessage( "SetScoreTeamTitles" );

        // request deployable colors, now that we've confirmed our team w/ the server
        Deployable[] deployables = FindObjectsOfType<Deployable>();
        foreach ( var d in deployables )
        {
            d.SetTeamColor();
        }


        // Outside challenges, other players' colliders are re-enabled by the combat manager.
        if ( combatMgr.challengeMgr == null ) // not in a challenge
        {
            combatMgr.ToggleOtherPlayerColliders( true );
        }
    }

    public void DropFlag ()
    {
        // The flag, when carried, is a child named "Flag" under the smoother's renderer transform.
        // DropFlag sends it OnDrop with true, while BroadcastDropFlag sends OnLocalDrop with no
        // argument.
        Transform flagT = smoother.rendererT.FindChild( "Flag" );
        if ( flagT != null )
        {
            flagT.gameObject.SendMessage( "OnDrop", true );
        }
    }

    public override void OnLocalDamage ( DamageData newDamage )
    {
        // During a challenge, a client ignores local damage reports entirely. The server and
        // offline play still process them.
        if ( UDPManager.isServer == false && combatMgr.challengeMgr != null )
        {
            return;
        }


        // Used only for the floating damage number. The health change itself is computed again
        // later, with integer truncation, by the server or the offline simulation.
        float variableDamage = GetVariableDamage( newDamage );

        // For the owner, the hurt sound is skipped while canBoost is false. Both boost methods
        // start BoostCooldown, which clears canBoost synchronously, before they call this method,
        // so the boost's own self-damage makes no hurt sound.
        if ( isMine )
        {
            // If we're getting hurt, play a damage sound.
            if ( canBoost && newDamage.damagePackage.playerDamage > 0 )
                GetComponent<AudioSource>().PlayOneShot( damageSfxs[Random.Range( 0, damageSfxs.Length )] );

        }
        else if ( isMine == false && newDamage.damagePackage.playerDamage > 0 && playerTeam != localPlayerTeam )
        {
            // On another machine, positive damage to an enemy shows hit-confirm particles and a
            // damage number at the victim's position.
            hitConfirmParticles.Play();

            HUDManager.DamageTextInfo dti = new HUDManager.DamageTextInfo( this.transform.position, variableDamage, HUDManager.DamageTextInfo.DamageTypes.player );
            GameObject.Find( "_HUD" ).SendMessage( "OnHitConfirm" );
            GameObject.Find( "_HUD" ).SendMessage( "OnDamageText", dti );
        }
        // we probably just healed
        else if ( isMine == false && newDamage.damagePackage.playerDamage < 0 && playerTeam == localPlayerTeam )
        {
            HUDManager.DamageTextInfo dti = new HUDManager.DamageTextInfo( this.transform.position, variableDamage, HUDManager.DamageTextInfo.DamageTypes.heal );
            GameObject.Find( "_HUD" ).SendMessage( "OnDamageText", dti );
        }

        // if local offline, simulate via udp method
        if ( UDPManager.isServer == null )
        {
            // Offline play runs the server's damage logic in-process.
            SimulateOnlineDamageLocally( newDamage );
        }

        // if we are online, send RPC to server
        if ( UDPManager.isServer == false )
        {
            NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "OnClientDamage", NetworkSerializer.sClass( newDamage, typeof( DamageData ) ) );
        }
    }

    /// <summary>
    /// Offline version of the server's damage handling. Instead of queuing RPCs, it calls
    /// OnServerSoftDamage and OnServerDamage directly on itself. Unlike OnClientDamage it has no
    /// canDamage, challenge or teammate filter and sends no direction indicator. Self-hits also
    /// become soft damage equal to the full delta, not half.
    /// </summary>
    private void SimulateOnlineDamageLocally ( DamageData newDamage )
    {
        // Starts from the package's full damage. Negative values are heals, since currentHealth
        // has this delta subtracted below.
        int healthDelta = (int)newDamage.damagePackage.playerDamage;

        // tweak health delta if of variable strength
        if ( newDamage.damagePackage.strength < 1 )
        {
            // Mathf.Lerp clamps strength to 0..1. With playerDamage 40, minDamageFactor 0.25 and
            // strength 0.5 this gives lerp(10, 40, 0.5) = 25. If truncation to int gives 0, the
            // delta is forced to 1, or -1 for a heal, so every partial hit counts. A playerDamage
            // of 0 therefore becomes a one-point heal.
            healthDelta = (int)Mathf.Lerp( newDamage.damagePackage.minDamageFactor * newDamage.damagePackage.playerDamage, newDamage.damagePackage.playerDamage, newDamage.damagePackage.strength );
            if ( healthDelta == 0 )
            {
                if ( newDamage.damagePackage.playerDamage > 0 )
                    healthDelta = 1;
                else
                    healthDelta = -1;
            }
        }

        // record if we had soft damage and healed it with a positive
        bool healedSoftDamage = false;

        // reduce damage if actual damage
        if ( healthDelta > 0 )
        {
            // bounce
            if ( newDamage.shooter == netSyncer.owner && healthDelta > 0 )
            {
                newDamage.damagePackage.softDamage = healthDelta;
                healthDelta = 0;

                newDamage.damagePackage.softDamageRecoveryTime = newDamage.damagePackage.softDamage * selfSoftDamageCooldownFactor;
            }

            // remove and heal up to soft damage
            else if ( currentSoftDamage > 0 )
            {
                // Real damage turns any remaining soft damage into permanent loss. A 20-point hit
                // with 12.7 soft pending removes 32 health, because the cast truncates 12.7 to 12,
                // and soft damage drops to 0.
                healthDelta += (int)currentSoftDamage;
                currentSoftDamage = 0;
                healedSoftDamage = true;
            }
        }

        // deal out damage!
        currentHealth -= healthDelta;
        // Clamped to the literal range 0..100, not to maxHealth.
        currentHealth = Mathf.Clamp( currentHealth, 0, 100 );

        // deal out soft damage
        if ( newDamage.damagePackage.softDamage > 0 )
        {
            // Soft damage and its recovery time both add up, so two quick boosts stack their
            // amounts and their drain times.
            currentSoftDamage += newDamage.damagePackage.softDamage;
            currentSoftDamageRecoveryTime += newDamage.damagePackage.softDamageRecoveryTime;

            // Soft state travels as a Vector2 of (amount, remaining recovery time), the same
            // format OnServerSoftDamage decodes.
            byte[] newSoftDamageBytes = NetworkSerializer.sVector2( new Vector2( currentSoftDamage, currentSoftDamageRecoveryTime ) );
            OnServerSoftDamage( newSoftDamageBytes );
        }
        // indicate soft damage was healed up (negative)
        else if ( healedSoftDamage )
        {
            byte[] newSoftDamageBytes = NetworkSerializer.sVector2( Vector2.zero );
            OnServerSoftDamage( newSoftDamageBytes );
        }

        // indicate onserver damage
        byte[] newHealthBytes = System.BitConverter.GetBytes( currentHealth );
        // Health goes through the same 4-byte int encoding the server sends, and OnServerDamage
        // decodes it and computes the HUD change.
        OnServerDamage( newHealthBytes );

        // Only the owner respawns here. In a challenge the drones are switched off first, and both
        // branches zero the pending soft recovery.
        if ( currentHealth <= 0 && isMine ) // death
        {
            if ( combatMgr.challengeMgr == null )
            {
                currentSoftDamageRecoveryTime = 0;
                StartCoroutine( RespawnRoutine() );
            }
            else // reset the challenge player
            {
                combatMgr.challengeMgr.DisableDrones();
                currentSoftDamageRecoveryTime = 0;
                StartCoroutine( RespawnRoutine() );
            }

        }
    }

    private float GetVariableDamage ( DamageData damageData )
    {
        // The same interpolation the damage code uses, kept as a float with no ±1 minimum.
        // Strength 1 returns the full playerDamage, and strength 0 returns minDamageFactor times
        // it.
        return Mathf.Lerp( damageData.damagePackage.minDamageFactor * damageData.damagePackage.playerDamage, damageData.damagePackage.playerDamage, damageData.damagePackage.strength );
    }

    public override void OnClientDamage ( byte[] dmgBytes )
    {
        // While a dead player's RespawnCooldown is running, every hit is ignored, including heals.
        if ( !canDamage )
        {
            return;
        }

        // This OnClientDamage method should only ever get called on the server.
        if ( combatMgr.challengeMgr != null )
        {
            return;
        }

        // The package arrives protobuf-serialized through NetworkSerializer.sClass from a client's
        // OnLocalDamage.
        DamageData damageData = (DamageData)NetworkSerializer.dClass( dmgBytes, typeof( DamageData ) );

        // Find out if the client is hitting their own teammate. Stop damage if so.
        NetworkTrafficManager.ClientInfo shooter = NetworkTrafficManager.GetClientFromOwner( damageData.shooter );

        // Drops positive damage from a known teammate who is not the victim. Heals from teammates
        // (negative damage) still apply, and so does self-damage, which becomes soft damage below.
        if ( shooter != null && shooter.team == playerTeam && damageData.shooter != netSyncer.owner && damageData.damagePackage.playerDamage > 0 )
        {
            return;
        }

        // The same variable-strength computation and ±1 minimum as SimulateOnlineDamageLocally:
        // for example 40 damage at strength 0.5 with minDamageFactor 0.25 gives 25.
        int healthDelta = (int)damageData.damagePackage.playerDamage;

        // tweak health delta if of variable strength
        if ( damageData.damagePackage.strength < 1 )
        {
            healthDelta = (int)Mathf.Lerp( damageData.damagePackage.minDamageFactor * damageData.damagePackage.playerDamage, damageData.damagePackage.playerDamage, damageData.damagePackage.strength );
            if ( healthDelta == 0 )
            {
                if ( damageData.damagePackage.playerDamage > 0 )
                    healthDelta = 1;
                else
                    healthDelta = -1;
            }
        }

        // record if we had soft damage and healed it with a positive
        bool healedSoftDamage = false;

        // self damage becomes soft damage
        if ( damageData.shooter == netSyncer.owner && healthDelta > 0 )
        {
            // The server halves self-inflicted damage into soft damage. A 30-point self-hit
            // becomes 15 soft damage with 1.5 seconds of recovery at the default factor of 0.1,
            // and no immediate health loss.
            damageData.damagePackage.softDamage = healthDelta * .5f;
            healthDelta = 0;
            damageData.damagePackage.softDamageRecoveryTime = damageData.damagePackage.softDamage * selfSoftDamageCooldownFactor;
        }
        // Only damage that survives the self-damage check converts pending soft damage into real
        // loss. Heals and self-hits leave soft damage in place.
        if ( healthDelta > 0 )
        {
            // remove and heal up to soft damage
            if ( currentSoftDamage > 0 )
            {
                healthDelta += (int)currentSoftDamage;
                currentSoftDamage = 0;
                healedSoftDamage = true;
            }
        }


        // deal out damage!
        currentHealth -= healthDelta;
        // Clamped to 0..100 before broadcasting, so clients never receive a negative or over-full
        // value.
        currentHealth = Mathf.Clamp( currentHealth, 0, 100 );


        // deal out soft damage
        if ( damageData.damagePackage.softDamage > 0 )
        {
            // The new soft amount is added to whatever is already draining, and the full (amount,
            // time) pair is broadcast so clients replace their values instead of adding.
            currentSoftDamage += damageData.damagePackage.softDamage;
            currentSoftDamageRecoveryTime += damageData.damagePackage.softDamageRecoveryTime;

            byte[] newSoftDamageBytes = NetworkSerializer.sVector2( new Vector2( currentSoftDamage, currentSoftDamageRecoveryTime ) );
            NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "OnServerSoftDamage", newSoftDamageBytes );
        }
        // indicate soft damage was healed up (negative)
        else if ( healedSoftDamage )
        {
            byte[] newSoftDamageBytes = NetworkSerializer.sVector2( Vector2.zero );
            NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "OnServerSoftDamage", newSoftDamageBytes );
        }

        // indicate onserver damage
        byte[] newHealthBytes = System.BitConverter.GetBytes( currentHealth );
        // Every client receives the authoritative health as a 4-byte int; OnServerDamage works out
        // the difference for HUD effects.
        NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "OnServerDamage", newHealthBytes );

        // send damage direction indicator
        if ( healthDelta > 0 && NetworkTrafficManager.FindPlayerNetSyncerWithOwner( damageData.shooter ) != null )
        {
            // Sent only when health actually dropped and the shooter still has a player object.
            // The factor includes any converted soft damage, so 20 damage plus 12 converted sends
            // 0.32.
            Vector3 posOfSource = NetworkTrafficManager.FindPlayerNetSyncerWithOwner( damageData.shooter ).transform.position;
            DamageIndicatorPackage damageIndicatorPackage = new DamageIndicatorPackage( posOfSource, (float)healthDelta / 100 );
            NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "ReceiveDamageInfo", NetworkSerializer.sClass( damageIndicatorPackage, typeof( DamageIndicatorPackage ) ) );
        }


        // Death is decided only on the server, from the clamped health value.
        if ( currentHealth <= 0 ) // death
        {
            Death( damageData );
        }
    }

    public void ReceiveDamageInfo ( byte[] damageIndicatorPackageBytes )
    {
        // Only the owning client draws direction indicators; every other copy ignores the
        // broadcast.
        if ( !isMine )
            return;

        DamageIndicatorPackage d = NetworkSerializer.dClass( damageIndicatorPackageBytes, typeof( DamageIndicatorPackage ) ) as DamageIndicatorPackage;
        hudMgr.CreateDamageDirectionIndicator( d );
    }

    /// <summary>
    /// A client asks the server to reset it. The server clears health and soft damage, then
    /// broadcasts ResetHealth to every copy.
    /// </summary>
    public void ChallengeReset ()
    {
        NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "ServerChallengeReset" );
    }

    public void ServerChallengeReset ()
    {
        currentHealth = 100;
        currentSoftDamage = 0;
        currentSoftDamageRecoveryTime = 0;

        NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "ResetHealth" );
    }

    /// <summary>
    /// Passing null skips all kill credit, so the death is announced as "died".
    /// </summary>
    public void SelfDeath ()
    {
        Death( null );
    }

    /// <summary>
    /// Runs on the killer's copies. Only the killer's own machine shows the decoded victim name as
    /// a HUD alert.
    /// </summary>
    public void OnConfirmedKill (byte[] victimNameBytes)
    {
        if ( isMine )
            hudMgr.AddAlert( "Eliminated <color=#ENEMY>" + NetworkSerializer.dString( victimNameBytes ) + "</color>" );
    }

    public void Death ( DamageData newDamage )
    {

        // Tells every client which death explosion to spawn: the burst variant when burst mode is
        // active.
        if ( burstMgr.currentBurstStatus == BurstManager.BurstStatus.inactive )
            NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "SpawnDeathEffect", NetworkSerializer.sBool( false ) );
        else
            NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "SpawnDeathEffect", NetworkSerializer.sBool( true ) );

        NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "ResetHealth" );

        DropFlag();

        // Kill credit requires a known shooter on a different team, so self-kills and team kills
        // give no reward or kill count.
        if ( newDamage != null )
        {
            var source = NetworkTrafficManager.GetClientFromOwner( newDamage.shooter );
            if ( source != null && source.team != playerTeam )
            {
                var netSourceSyncer = NetworkTrafficManager.FindPlayerNetSyncerWithOwner( newDamage.shooter );

                NetworkTrafficManager.QueueRPCUpdateForClients( netSourceSyncer.id, "OnConfirmedKill", NetworkSerializer.sString( displayName ) );
                ScoringManager.RewardInput reward = new ScoringManager.RewardInput( netSourceSyncer, "Kill", 1 );
                ScoringManager.GiveReward( reward );
                source.kills++;
            }
        }

        // AutoIncome pays whole seconds alive. Spawning at 12.4 and dying at 47.9 gives
        // floor(35.5) = 35.
        float playerAliveTime = Mathf.Floor( Time.time - lastSpawnTime );
        ScoringManager.RewardInput r = new ScoringManager.RewardInput( netSyncer, "AutoIncome", playerAliveTime );
        ScoringManager.GiveReward( r );


        // Lets the burst manager react to the death before scores are tallied.
        burstMgr.OnDeath();

        // The victim's own client record is looked up by owner id to increment its death count.
        NetworkTrafficManager.ClientInfo info = NetworkTrafficManager.GetClientFromOwner( netSyncer.owner );
        info.deaths++;

        GameObject.Find( "_Manager" ).SendMessage( "UpdateScores" );

        string eventText = "";
        // The killer's and victim's pilot names come from the client records, not from this
        // object's pilotName.
        if ( newDamage != null && NetworkTrafficManager.GetClientFromOwner( newDamage.shooter ) != null )
            eventText = NetworkTrafficManager.GetClientFromOwner( newDamage.shooter ).pilotName + " KILLED " + NetworkTrafficManager.GetClientFromOwner( netSyncer.owner ).pilotName;
        else
            eventText = NetworkTrafficManager.GetClientFromOwner( netSyncer.owner ).pilotName + " died";

        NetworkTrafficManager.QueueRPCUpdateForClients( 0, "EventNotification", NetworkSerializer.sString( eventText ) );


        // Health is refilled on the server at once; RespawnCooldown keeps it from taking damage
        // until the respawn window passes.
        currentHealth = 100;

        // Starts the five-second damage immunity, after which the server broadcasts full health
        // again.
        StartCoroutine( RespawnCooldown() );
    }

    /// <summary>
    /// Recieves an updated health int from the server then sends damage parsed info to the local HUD_manager.
    /// </summary>
    public override void OnServerDamage ( byte[] healthBytes )
    {
        // The actual damage value is hidden in byte[] as ints. Parse it out.
        int previousLocalHealth = currentHealth;
        // The server sends the new health, not the change, so the difference from the value held
        // before gives the change. Going from 80 to 55 is 25 damage (indicator plus hurt sound);
        // going from 55 to 70 is a 15-point heal indicator.
        int newServerHealth = System.BitConverter.ToInt32( healthBytes, 0 );
        currentHealth = newServerHealth;
        int damageTaken = previousLocalHealth - newServerHealth;

        if ( isMine )
        {
            if ( damageTaken > 0 )
            {
                hudMgr.DamageIndicatorAdjustment( damageTaken );

                int rand = Random.Range( 0, damageSfxs.Length );
                GetComponent<AudioSource>().PlayOneShot( damageSfxs[rand] );
            }
            else if ( damageTaken < 0 )
            {
                hudMgr.HealIndicatorAdjustment( -damageTaken );
            }

            RefreshHealthDisplay();

            // Respawn starts only once: isRespawning blocks duplicates, and the challengeMgr field
            // checked here excludes challenge play.
            if ( currentHealth <= 0 && !isRespawning && challengeMgr == null ) // kinda duct tapey with the challenge stuff
                StartCoroutine( RespawnRoutine() );
        }

        // Keeps the inherited currentHP in step with the authoritative value. Update also copies
        // currentHealth into it every frame.
        currentHP = newServerHealth;

        // Other players' health bars exist only on clients, as name tags over their heads.
        if ( UDPManager.isServer == false && !isMine )
            if ( activeNameTag != null )
            {
                activeNameTag.UpdateHealthBar( currentHealth, currentSoftDamage );
            }


        return;
    }

    public void OnServerSoftDamage ( byte[] softDamageBytes )
    {
        // Decodes the (amount, remaining recovery time) pair sent by the server or the offline
        // simulation, then replaces the local values outright.
        Vector2 soft_Damage = NetworkSerializer.dVector2( softDamageBytes );

        float previousSoftDamage = currentSoftDamage;

        float softDamage = soft_Damage.x;
        float softDamageRecoveryTime = soft_Damage.y;
        currentSoftDamage = softDamage;
        currentSoftDamageRecoveryTime = softDamageRecoveryTime;
        // Positive when soft damage shrank. A drop from 20 to 0, meaning the soft damage was
        // converted by a real hit, flashes a 20-point damage indicator. New soft damage, such as 0
        // to 15, gives a negative value and no indicator.
        float damageAdjustment = previousSoftDamage - softDamage;


        if ( isMine )
        {
            RefreshHealthDisplay();

            if ( damageAdjustment > 0 )
            {
                hudMgr.DamageIndicatorAdjustment( ( int )damageAdjustment );
            }

        }


    }

    public void UpdateSoftDamage ()
    {
        // The exact-zero check works because every clearing path below assigns exactly 0.
        if ( currentSoftDamage == 0 )
            return;

        // The rate is the remaining amount over the remaining time, so the drain is linear and
        // reaches zero with the timer. For 20 soft over 2 seconds at 0.02-second frames, the rate
        // stays 10 per second and the first frame leaves 19.8 and 1.98. A recovery time of zero
        // makes the rate infinite, which pushes the amount below zero and clears both.
        float damageThisFrame = ( currentSoftDamage / currentSoftDamageRecoveryTime ) * Time.deltaTime;
        currentSoftDamage -= damageThisFrame;
        currentSoftDamageRecoveryTime -= Time.deltaTime;

        // Either value running out clears both, so soft damage never stays without a timer.
        if ( currentSoftDamage <= 0 )
        {
            currentSoftDamage = 0;
            currentSoftDamageRecoveryTime = 0;
        }

        if ( currentSoftDamageRecoveryTime <= 0 )
        {
            currentSoftDamage = 0;
            currentSoftDamageRecoveryTime = 0;
        }

        // The owner's HUD bar reflects the drain every frame.
        if ( isMine )
        {
            RefreshHealthDisplay();
        }

        // update healthbar over head
        if ( activeNameTag != null && UDPManager.isServer == false )
        {
            if ( !isMine )
                activeNameTag.UpdateHealthBar( currentHealth, currentSoftDamage );
        }
    }

    public void ShowHitParticles()
    {
        hitConfirmParticles.Play();
    }

    /// <summary>
    /// Spawns the death explosion. Velocity and a gravity flag are packed into one Quaternion so a
    /// single SendMessage argument carries four floats: x, y and z are velocity, and w is 1 in
    /// ground gravity so debris falls, otherwise 0. Remote copies are then moved to (1000, 1000,
    /// 1000) until the server repositions them.
    /// </summary>
    public void SpawnDeathEffect ( byte[] boolBytes )
    {
        // The decoded flag selects the burst variant of the explosion.
        bool wasPowered = NetworkSerializer.dBool( boolBytes );
        GameObject deathEffect = Instantiate( deathEffectPrefab, transform.position, transform.rotation ) as GameObject;

        // Debris falls only if the player died in ground gravity; in every other state it floats.
        float gibGravity = 0;
        if ( currentPlayerState == PlayerState.NormGrav )
            gibGravity = 1;

        // Carries velocity in x, y and z and the gravity flag in w.
        Quaternion packedVelocity =  new Quaternion(currentVelocity.x, currentVelocity.y, currentVelocity.z, gibGravity );
        if ( wasPowered )
            deathEffect.SendMessage("ExplodeBurst", packedVelocity);
        else
            deathEffect.SendMessage("Explode", packedVelocity);

        // move out of the way, we have to wait for the server to move us.
        if ( !isMine )
            transform.position = Vector3.one * 1000;
    }

    IEnumerator RespawnCooldown ()
    {
        // Runs on the server. Damage stays blocked for a fixed 5 seconds regardless of
        // respawnCooldown.
        canDamage = false;
        yield return new WaitForSeconds( 5 );

        // give us, dead 100 hp
        byte[] newHealthBytes = System.BitConverter.GetBytes( 100 );
        // Reuses the damage broadcast to hand every client 100 health once the window ends.
        NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "OnServerDamage", newHealthBytes );

        canDamage = true;
    }


    /// <summary>
    /// Resets the health state of the player
    /// </summary>
    public void ResetHealth ()
    {
        // Full reset applied on every copy when the server broadcasts ResetHealth.
        currentHealth = 100;
        currentSoftDamage = 0;
        currentSoftDamageRecoveryTime = 0;
        RefreshHealthDisplay();

        // The inherited currentHP is reset too, and on clients a remote player's name tag is
        // refilled to match.
        currentHP = 100;
        // Only clients update another player's name tag, since the server and the owner have no
        // tag for this player.
        if ( UDPManager.isServer == false )
            if ( isMine == false )
            {
                activeNameTag.UpdateHealthBar( currentHP, currentSoftDamage );
            }
    }
    #endregion PLAYERMANAGER




    #region TEAM / CONNECTION / RESPAWN


    private void OnConnectedToServer ()
    {
        // A client starts its first respawn cycle as soon as it connects. Because the team is
        // still 0, that cycle shows team select.
        if ( UDPManager.isServer == false )
            StartCoroutine( RespawnRoutine() );

    }


    private void SetUpRenderTexture ()
    {
    }

    public void Respawn ()
    {
        StartCoroutine( RespawnRoutine() );
    }

    /// <summary>
    /// Guards RespawnRoutine against running twice at once. It is set when a cycle starts and
    /// cleared only in ExecuteRespawn.
    /// </summary>
    public bool isRespawning;
    /// <summary>
    /// When set, ExecuteRespawn reinitialises weapons instead of just resetting them, and
    /// ReinitializeLoadout clears the flag again.
    /// </summary>
    public bool shouldReinitializeLoadout;


    public void SpawnProtection ( int zoneTeam )
    {
    }

    /// <summary>
    /// One-shot flag: the next RespawnRoutine uses twice respawnDelay (10 seconds at the default)
    /// and then clears it.
    /// </summary>
    bool extendedSpawnTime;
    /// <summary>
    /// PLAYER -- done from console suicide command.
    /// </summary>

    public void OnConsoleSuicide ()
    {
        // The flag must be set before the coroutine starts, because RespawnRoutine reads it before
        // its first long wait.
        extendedSpawnTime = true;
        BroadcastDropFlag();
        StartCoroutine( RespawnRoutine() );
    }

    public void BroadcastDropFlag ()
    {
        Transform flagT = smoother.rendererT.FindChild( "Flag" );
        if ( flagT != null )
        {
            flagT.gameObject.SendMessage( "OnLocalDrop" );
        }
    }

    public void BroadcastName ( string newPilotName )
    {
    }

    public void SetName ( byte[] newNameBytes )
    {
        // The owner already knows its name, so this only updates remote copies.
        if ( isMine )
            return;

        // The decoded name is used both as pilotName and as the inherited displayName shown in
        // announcements.
        pilotName = NetworkSerializer.dString( newNameBytes );
        displayName = pilotName;

        // since we don't call initialize twice, we need to make sure we actually call it enough for ourselves
        if ( activeNameTag == null )
            Initialize();

        // A name tag is registered with the HUD using the player health-bar type.
        activeNameTag = hudMgr.RegisterNametag( this, UINameTag.HealthBarType.player );

        // server relay
        if ( UDPManager.isServer == true )
        {
            NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "SetName", newNameBytes );
        }
    }

    /// <summary>
    /// Hides the player, counts down the respawn time and updates the quick respawn price.
    /// </summary>
    /// <returns>The routine.</returns>
    IEnumerator RespawnRoutine ()
    {

        // A second call while a cycle is running exits at once, so deaths and suicides cannot
        // stack countdowns.
        if ( isRespawning == true )
            yield break;


        // wait for third party to respawn
        while ( combatMgr.menuMgr.UIPostGamePanel.activeInHierarchy == true )
            yield return null;

        // Marked respawning only after the post-game panel closes, so the duplicate guard above
        // does not block cycles queued during that wait.
        isRespawning = true;
        // Freezes movement, since no state handler runs for kinematic and external forces are
        // ignored.
        currentPlayerState = PlayerState.kinematic;

        hudMgr.Hide();

        // Clients show either team selection, when the owner has no team yet, or the death screen.
        if ( UDPManager.isServer == false )
        {
            // if first spawn, have the player choose a team first
            if ( isMine && localPlayerTeam == 0 )
                GameObject.Find( "_Manager" ).SendMessage( "ShowPreGameScreen" );
            else
                GameObject.Find( "_Manager" ).SendMessage( "OnDelayedDeathScreen" );
        }

        // Respawn time depends on the team's stage: 6 seconds at stage 1, 5 at stage 2, 4 at stage
        // 3, and 6 if the team is unknown.
        CombatManager.TeamStage myStage = CombatManager.TeamStage.stage1;
        if ( playerTeam == 1 )
            myStage = combatMgr.teamOneStage;
        else if ( playerTeam == 2 )
            myStage = combatMgr.teamTwoStage;

        float currentRespawnTime = 6f;
        if ( myStage == CombatManager.TeamStage.stage1 )
            currentRespawnTime = 6f;
        else if ( myStage == CombatManager.TeamStage.stage2 )
            currentRespawnTime = 5f;
        else if ( myStage == CombatManager.TeamStage.stage3 )
            currentRespawnTime = 4f;


        // Cooldown that the wait loop below drains frame by frame.
        respawnCooldown = currentRespawnTime;

        // A console suicide overrides the stage time with double respawnDelay.
        if ( extendedSpawnTime )
        {
            extendedSpawnTime = false;
            respawnCooldown = respawnDelay * 2;
        }

        // Offline play always waits 3 seconds. This check comes last, so it overrides even the
        // suicide penalty.
        if ( UDPManager.isServer == null )
        {
            GameObject.Find( "_Manager" ).SendMessage( "OnDelayedDeathScreen" );
            respawnCooldown = 3; // shorter
        }


        // Weapons are holstered at once so the dead player cannot fire.
        weaponMgr.HolsterWeapons();

        LocalCameraManager.SetFOV( MenuManager._fieldOfView );
        currentVelocity = Vector3.zero;

        deathCam.transform.parent = null;
        // On the first spawn the death camera stays where it is; later it is placed 20 units
        // behind the ship, looking the same way.
        if ( hasSpawned )
        {
            deathCam.transform.position = transform.position + transform.forward * -20;
            deathCam.transform.rotation = transform.rotation;
        }
        hasSpawned = true;
        // Audio switches to the dead listener while waiting, and ExecuteRespawn swaps it back.
        playerAudiolistener.enabled = false;
        deadAudioListener.enabled = true;

        cameraComposer.ChangeState( CameraComposer.CameraState.dead );

        // Health and soft damage are refilled at the start of the countdown, so the HUD already
        // shows full health on the death screen.
        currentHealth = 100;
        currentSoftDamage = 0;
        RefreshHealthDisplay();

        // Every respawn starts floating. For the owner, NormGravToZeroGravTransition sets ZeroGrav
        // before its first yield, so the state leaves kinematic here.
        OnNormGravToZeroGrav();

        // Parks the ship far outside the play area until a spawn point moves it.
        transform.position = new Vector3( 1000, 1000, -1000 );


        // wait for team to be issued by server
        if ( UDPManager.isServer == false )
        {
            // On a client, the owner's countdown does not begin until the server has assigned a
            // team.
            while ( isMine && localPlayerTeam == 0 )
                yield return null;
        }

        // Starts far above any real second count, so the first pass of the loop always updates the
        // quick-respawn price.
        int respawnCounter = 999999;
        // During a match the loadout-change cost index is raised to at least 1, which enables the
        // quick-respawn pricing below.
        if ( combatMgr.currentGameState == CombatManager.GameState.game )
            if ( burstMgr.currentLoadoutChangeCostIndex <= 0 )
            {
                burstMgr.currentLoadoutChangeCostIndex = 1;
            }

        // Counts down in real frame time. The price is recalculated only when the whole-second
        // part changes, so a 6-second wait updates it at 5, 4, 3, 2, 1 and 0.
        while ( respawnCooldown > 0 )
        {
            respawnCooldown -= Time.deltaTime;

            if ( burstMgr.currentLoadoutChangeCostIndex > 0 )
            {
                int seconds = ( int )respawnCooldown;
                if ( seconds < respawnCounter )
                {
                    respawnCounter = seconds;
                    // The full respawn time is truncated to int for the cost calculation, and the
                    // current whole seconds are passed with it.
                    burstMgr.CalculateQuickRespawnCost( ( int )currentRespawnTime, seconds );
                    combatMgr.menuMgr.SetPrice( combatMgr.menuMgr.quickRespawnPriceLabel, burstMgr.currentQuickRespawnCost );
                    combatMgr.menuMgr.SetQuickRespawnButtonStatus();
                }
            }

            yield return null;
        }
        // Leaves exactly zero. The method ends here; the player stays hidden and respawning until
        // ExecuteRespawn runs.
        respawnCooldown = 0;
    }

    public void OnExitSpawnProtection ()
    {
        if ( isMine )
            combatMgr.SetSpawnProtectionTrigger( false );
    }

    public void ExecuteRespawn ()
    {
        // Mouse inversion is re-read on every respawn, so settings changed while dead take effect.
        invertY = ConfigManager.ReadBool( "Controls", "InvertMouseY" );

        currentVelocity = Vector3.zero;

        // Loadout priority: a paid loadout change first, then weapons the server preloaded,
        // otherwise a plain weapon reset. Clients ask the server for the reset by RPC, while the
        // server and offline play reset directly.
        if ( loadoutMgr.CheckForNewLoadout() && loadoutMgr.paidForLoadoutChange )
        {
            loadoutMgr.ChangeLoadout();
        }
        // if we have weapons loaded (preloaded by server)
        else if ( shouldReinitializeLoadout )
        {
            ReinitializeLoadout();
        }
        // otherwise reset the current weapons
        else
        {
            if ( UDPManager.isServer == false )
            {
                NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "ResetWeapons" );
            }
            else
                weaponMgr.ResetWeapons();
        }

        // Restores the live listener and the playing camera, then clears the respawn guard so a
        // later death can start a new cycle.
        playerAudiolistener.enabled = true;
        deadAudioListener.enabled = false;

        cameraComposer.ChangeState( CameraComposer.CameraState.playing );
        isRespawning = false;



        //if the loadout was just instantiated via NetSyncer, (manager), defer the loadout 
        if ( netSyncer != null && needsLoadoutResync )
        {
            // Runs once, on the first respawn where netSyncer exists.
            loadoutMgr.ResyncLoadout();
            needsLoadoutResync = false;
        }

        // The HUD is shown full at once, without waiting for the server's health broadcast.
        hudMgr.UpdateHealthDisplay( 100, 0 );

        if ( UDPManager.isServer == false )
        {
            // The server's copy records the spawn time and confirms the team to every client.
            NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "OnSpawn" );
        }

        AudioListener.volume = ConfigManager.ReadFloat( "Audio", "Volume" );

        // request our spawn point off the server
        if ( UDPManager.isServer == false )
        {

            // A client asks the server for a spawn point. The answer is applied by the owner in
            // OnServerGaveSpawn.
            NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "OnClientRequestSpawn" );
        }
        // are we the server, spawn locally
        else if ( UDPManager.isServer == true )
        {
            Debug.LogError("server shouldn't be calling ExecuteRespawn");
        }
        // we must be offline, spawn locally
        else if ( UDPManager.isServer == null )
        {
            // Offline, the manager picks a spawn directly, or in a challenge the challenge manager
            // resets the player.
            if ( combatMgr.challengeMgr == null )
                GameObject.Find( "_Manager" ).SendMessage( "FindSpawn", this );
            else
            {
                challengeMgr.ResetChallengePlayer();
            }	
        }

        // Raises the cost index to 1 only when it is exactly 0, and then refreshes the burst HUD.
        if ( combatMgr.currentGameState == CombatManager.GameState.game )
            if ( burstMgr.currentLoadoutChangeCostIndex == 0 )
            {
                burstMgr.currentLoadoutChangeCostIndex = 1;
                burstMgr.RefreshHUD();
            }
    }

    public void OnClientRequestSpawn ()
    {
        // On the server, the manager receives this player and chooses a spawn for it.
        GameObject.Find( "_Manager" ).SendMessage( "FindSpawn", this );
    }

    public void OnServerGaveSpawn ( byte[] spawnNameBytes )
    {
        if ( isMine )
        {
            // The decoded string must name an existing scene object, since the result of
            // GameObject.Find is used directly to send Spawn with this player.
            string location = NetworkSerializer.dString( spawnNameBytes );
            GameObject.Find( location ).SendMessage( "Spawn", this );
        }
    }

    public void ReinitializeLoadout ()
    {
        if ( UDPManager.isServer == false )
        {
            NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "ReinitializeWeapons" );
        }
        else
            weaponMgr.ReinitializeWeapons();

        // Cleared whichever path ran, so the next respawn goes back to the ordinary weapon reset.
        shouldReinitializeLoadout = false;
    }

    /// <summary>
    /// PLAYERMANAGER, has subscriber (server nettraffic manager)
    /// </summary>
    public void OnSpawn ()
    {
        // Runs on the server's copy. It records the spawn time used for AutoIncome and refills
        // health.
        lastSpawnTime = Time.time;
        currentHealth = 100;
        // Every client is told this player's team, so late or mismatched colouring is corrected on
        // each spawn.
        NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "ConfirmTeam", NetworkSerializer.sInt( playerTeam ) );
    }

    public void ConfirmTeam ( byte[] teamInfo )
    {
        int team = NetworkSerializer.dInt( teamInfo );
        // The server's value wins: a mismatch is logged and then applied anyway.
        if ( team != playerTeam )
            Debug.LogWarning( "Team was different!" );

        SetTeam( team );
    }

    public override void OnDestroy ()
    {
        // The base cleanup runs before this player's own list and HUD entries are removed.
        base.OnDestroy();

        if ( CombatManager._players.Contains( this ) )
            CombatManager._players.Remove( this );

        // Name tags for other players exist only on clients, so only there is the tag removed.
        if ( !isMine && UDPManager.isServer == false )
            GameObject.Find( "_HUD" ).SendMessage( "RemoveNameTag", this );

        // Remote copies own a separate IK object that would outlive the player if not destroyed
        // with it.
        if ( !isMine && playerIK != null )
            Destroy( playerIK.gameObject );
    }


    #endregion TEAM / CONNECTION / RESPAWN

    #region MOVEMENT_AIMING

    public void UpdatePivot( float newPivotX)
    {
        // Sets pitch directly without updating cumulativeVerticalMouseMovement, so the next
        // OrientedAim call overwrites it with the accumulated pitch.
        aimPivot.localEulerAngles = new Vector3(newPivotX, 0, 0);
    }


    #endregion MOVEMENT_AIMING


    public PlayerState currentPlayerState;

    /// <summary>
    /// Explicit int values. Update, FixedUpdate and LateUpdate run code only for ZeroGrav,
    /// NormGrav, Spider, ZeroGravToNormGrav and ZeroGravToSpider; the other states, including
    /// kinematic, do nothing each frame.
    /// </summary>
    public enum PlayerState : int
    {
        ZeroGrav = 0,
        NormGrav = 1,
        Spider = 2,
		ZeroGravToNormGrav = 3,
        ZeroGravToSpider = 4,
        NormGravToZeroGrav = 5,
        NormGravToSpider = 6,
        SpiderToZeroGrav = 7,
        SpiderToNormGrav = 8,
        kinematic = 9,
    }

    Vector3 currentOrientedDirection;

    public Transform aimPivot;
    public Transform chasis;
    /// <summary>
    /// The plane that GetTotalRotation and CheckIfRightsideUp measure against.
    /// CheckForSpiderSurface sets it 100 units behind a hit surface, and
    /// ZeroGravToNormGravTransition sets it 100 units below the chassis along gravity.
    /// </summary>
    Plane currentAlignmentPlane;

    /// <summary>
    /// Surface chosen for landing or walking. It is null when none is in range, and cleared when
    /// the player leaves spider mode.
    /// </summary>
    SpiderSurface currentValidSpiderSurface;

    public TextMesh landingText;

    public AudioClip spiderAbort;
    public AudioClip toZeroG;
    public AudioClip spiderJump;
    public AudioClip spiderLand;
    public AudioClip spiderInitiateLand;

    public AudioClip movementZeroG;
    public AudioClip movementGround;
    public AudioSource loopAudioSrc;
	
	public NetSyncer netSyncer;
    public ThrustManager thrustMgr;
	public WeaponManager weaponMgr;
    public Collider physicalCollider;
    public Transform chargeBarStart, chargeBarEnd;
    public LineRenderer chargeBarLineRenderer;

    public ChallengeManager challengeMgr;

    public float dynamicSensitivity = 1;
    public Vector2 dynamicSensitivityXY = Vector2.zero;
    /// <summary>
    /// Squared speed tracked for particle emission. It drops instantly but rises smoothly.
    /// </summary>
    float smoothedSpeed;

    /// <summary>
    /// Set when a charge is cancelled by pressing down. The next jump-key release then only clears
    /// the flag instead of jumping.
    /// </summary>
    bool didCancelJumpCharge;
    public float cleanMouseInputX;

    private float cleanMouseInputY;

    /// <summary>
    /// Ring buffers of recent mouse deltas, used only by input mode 2. They are created lazily and
    /// recreated if mouseSmoothSteps changes.
    /// </summary>
    float[] mouseInputsX;
    float[] mouseInputsY;

    /// <summary>
    /// Mode 2 averages the last 16 frames of input.
    /// </summary>
    int mouseSmoothSteps = 16;
    public Vector2 normalizedMouseInput = Vector2.zero;

    // 0 =  raw, 1 = smoothed, 2 = advanced smoothed
    int mouseInputMode;
    /// <summary>
    /// Pitch and yaw rates in oriented aiming use the NormGrav X and Y values times
    /// mouseSensitivityFactor. Free zero-g aim uses mouseSensitivityZeroGrav.
    /// </summary>
    public float mouseSensitivity = 2;
    public float mouseSensitivityZeroGrav = 1;
    public float mouseSensitivityNormGravX = 1;
    public float mouseSensitivityNormGravY = 1;
    public float mouseSensitivityFactor = 1;
    public float zeroGravSensitivityModifier = 1000;
    [HideInInspector]
    public float verticalMovement;

    float smoothPivotAngle;
    float pivotSmoothing = 5;
    /// <summary>
    /// Accumulates pushes between movement steps. Each movement method consumes it and resets it to
    /// zero.
    /// </summary>
    Vector3 externalForce = Vector3.zero;

    /// <summary>
    /// Velocity change over the last fixed step, recomputed in MovePlayer.
    /// </summary>
    public Vector3 currentAcceleration = Vector3.zero;
    public Vector3 lastVelocity = Vector3.zero;
    /// <summary>
    /// Aim pitch in degrees, clamped to ±90 by OrientedAim and written to aimPivot. Transitions
    /// subtract chassis pitch corrections from it so the view direction stays put.
    /// </summary>
    public float cumulativeVerticalMouseMovement;

    Vector3 lastPosition = Vector3.zero;

    /// <summary>
    /// Set when a collision happens during a controlled landing. If the landing is then aborted,
    /// speed is clamped to 10.
    /// </summary>
    bool hadLandingCollision = false;

    /// <summary>
    /// Compared against sqrMagnitude throughout, so 500 caps normal zero-g speed at about 22.4
    /// units per second.
    /// </summary>
    public float normalMaxSpeed = 500;
    public float thrust = 35;
    public float rollSpeed = 4;
    /// <summary>
    /// Roll ramp in the range -1..1. Held roll keys push it toward ±1, and releasing them decays it
    /// toward 0 at twice the rate.
    /// </summary>
    float rollAcceleration;
    /// <summary>
    /// While both roll keys are held for auto-levelling, 0 means not chosen and 1 or 2 latch the
    /// first direction picked, so the roll stops instead of oscillating once it passes level.
    /// </summary>
    int autoRollDirection;
    /// <summary>
    /// True during ZeroGravRoll180, which suspends oriented aiming until the flip completes.
    /// </summary>
    bool isRollTransitioning;
    Plane groundPlane;

    /// <summary>
    /// Radius of the ring of ground-probe rays cast by CheckForGround.
    /// </summary>
    public float playerColliderRadius = 2.75f;
    /// <summary>
    /// Spider probing starts this far above the predicted position, and a level surface is expected
    /// at standingHeight plus this distance.
    /// </summary>
    public float maximumSlope = 1;
    /// <summary>
    /// Target hover height above ground that the ground and spider corrections aim for.
    /// </summary>
    public float standingHeight = 3;
    public float spiderAcceleration = .08f;
    /// <summary>
    /// Largest speed change FindVectorDrag removes per step along one axis while walking without
    /// input.
    /// </summary>
    public float spiderDeceleration = .16f;
    public float spiderSpeed = 1;
    /// <summary>
    /// Jump speed along chassis up at zero charge (x) and at full charge (y).
    /// </summary>
    public Vector2 normGravJumpForce = new Vector2( 30, 100 );
    public Vector2 spiderJumpForce = new Vector2( 60, 120 );

    public bool isGrounded;
    /// <summary>
    /// Charge fills from 0 to 1 over jumpChargeDuration (0.5 seconds by default) while charging,
    /// and drains twice as fast otherwise.
    /// </summary>
    bool jumpCharging;
    public float jumpCharge;
    public float jumpChargeDuration = .5f;

    public AudioClip boostDeny;
    public AudioClip boostSfx;
    /// <summary>
    /// Package sent as self-damage when boosting. The zero-g boost fills its soft damage from
    /// current health first.
    /// </summary>
    public Equippable.DamagePackage boostDamagePackage;
    /// <summary>
    /// World-space boost effect, detached from the ship in Start so BoostAnimation can leave it
    /// behind.
    /// </summary>
    public Transform boostEffectT;
    public Renderer boostEffectR;
    /// <summary>
    /// Cleared for boostCooldown seconds after each boost. OnLocalDamage also uses it to skip the
    /// hurt sound for the boost's own damage.
    /// </summary>
    bool canBoost = true;

    public PlayerIKManager playerIK;
    /// <summary>
    /// While true, ground and zero-g movement stop integrating input, and speed gates wait until it
    /// clears.
    /// </summary>
    public bool movementOverrided;
    public AudioSource mouseNoiseSrc;
    /// <summary>
    /// Gravity direction for ground mode. NormGravMovement accelerates along it at 98.1 units per
    /// second squared.
    /// </summary>
    Vector3 currentGravityDirection;

    void FixedUpdate()
    {
        // Only the owner simulates physics; remote copies are positioned by network sync.
        if ( !isMine )
            return;

        // Physics-rate handlers do movement; the Update handlers deal with input edges and the
        // HUD.
        switch ( currentPlayerState )
        {
            case PlayerState.ZeroGrav:
                {
                    ZeroGravFixedUpdate();
                }
                break;
            case PlayerState.NormGrav:
                {
                    NormGravFixedUpdate();
                }
                break;
            case PlayerState.Spider:
                {
                    SpiderFixedUpdate();
                }
                break;
            case PlayerState.ZeroGravToNormGrav:
                {
                    ZeroGravToNormGravFixedUpdate();
                }
                break;
            case PlayerState.ZeroGravToSpider:
                {
                    ZeroGravToSpiderFixedUpdate();
                }
                break;
            case PlayerState.NormGravToZeroGrav:
                {
                }
                break;
            case PlayerState.NormGravToSpider:
                {
                }
                break;
            case PlayerState.SpiderToZeroGrav:
                {
                }
                break;
            case PlayerState.SpiderToNormGrav:
                {
                }
                break;
            default:
                {
                }
                break;
        }
    }

    void LateUpdate()
    {
        if ( !isMine )
            return;

        // Aiming runs in LateUpdate, after Update has processed this frame's mouse input through
        // CommonUpdate.
        switch ( currentPlayerState )
        {
            case PlayerState.ZeroGrav:
                {
                    ZeroGravLateUpdate();
                }
                break;
            case PlayerState.NormGrav:
                {
                    NormGravLateUpdate();
                }
                break;
            case PlayerState.Spider:
                {
                    SpiderLateUpdate();
                }
                break;
            case PlayerState.ZeroGravToNormGrav:
                {
                    ZeroGravToNormGravLateUpdate();
                }
                break;
            case PlayerState.ZeroGravToSpider:
                {
                    ZeroGravToSpiderLateUpdate();
                }
                break;
            case PlayerState.NormGravToZeroGrav:
                {
                }
                break;
            case PlayerState.NormGravToSpider:
                {
                }
                break;
            case PlayerState.SpiderToZeroGrav:
                {
                }
                break;
            case PlayerState.SpiderToNormGrav:
                {
                }
                break;
            default:
                {
                }
                break;

        }
    }

    void CommonUpdate()
    {
        // Stabilised mode is re-read from the menu every frame, so toggling it takes effect at
        // once.
        isStabilizationEnabled = MenuManager.stabalized;

        // Mouse input must be cleaned before the LateUpdate aim handlers read cleanMouseInputX and
        // cleanMouseInputY.
        ProcessMouseInput();

        // Pressing down while charging cancels the charge. didCancelJumpCharge makes the following
        // release a no-op, and remote copies are told to stop their charge animation.
        if ( inputMoveDownDown )
        {
            if ( jumpCharging == true )
            {
                jumpCharging = false;
                didCancelJumpCharge = true;

                if ( netSyncer != null )
                    NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "SetJumpChargeFalse");
            }
        }

        //do hud jump bar updates
        if ( isMine )
            UpdateJumpChargeBar();


        //set aud sources with state
        if ( currentPlayerState == PlayerState.ZeroGrav )
        {
            // In zero-g the engine loop plays while any thrust key, or the stop key, is held, and
            // stops when none are.
            if ( inputMoveRight || inputMoveLeft || inputMoveForward || inputMoveBackward || inputMoveUp || inputMoveDown || inputStop )
            {
                if ( !loopAudioSrc.isPlaying )
                {
                    if ( currentPlayerState != PlayerState.NormGrav || isGrounded )
                        loopAudioSrc.Play();
                }

                else
                {
                    if ( currentPlayerState == PlayerState.NormGrav
                        && !isGrounded )
                        loopAudioSrc.Stop();
                }
            }
            else
            {
                loopAudioSrc.Stop();
            }
        }
        else if ( currentPlayerState == PlayerState.NormGrav )
        {
            // In ground mode only horizontal movement keys run the loop.
            if ( inputMoveRight || inputMoveLeft || inputMoveForward || inputMoveBackward )
            {
                if ( !loopAudioSrc.isPlaying )
                {
                    if ( currentPlayerState != PlayerState.NormGrav || isGrounded )
                        loopAudioSrc.Play();
                }

                else
                {
                    if ( currentPlayerState == PlayerState.NormGrav
                        && !isGrounded )
                        loopAudioSrc.Stop();
                }
            }
            else
            {
                loopAudioSrc.Stop();
            }
        }
        // Because && binds tighter than ||, this reads as grounded in NormGrav, or in Spider
        // regardless of grounding. Volume follows horizontal mouse speed: an input of 4 gives 0.4,
        // and 10 or more gives 1.
        if ( isGrounded && currentPlayerState == PlayerState.NormGrav || currentPlayerState == PlayerState.Spider )
        {
            mouseNoiseSrc.volume = Mathf.Clamp( Mathf.Abs( inputMouseX / 10 ), 0, 1 );
        }
        else
        {
            mouseNoiseSrc.volume = 0;
        }

    }

    float GetAverage(float[] input)
    {
        float total = 0f;
        for ( int i = 0; i < input.Length; i++ )
            total += input[i];
        // Callers here always pass buffers of mouseSmoothSteps entries (16), so the division is
        // never by zero.
        return total / input.Length;
    }

    float[] AddValueToQueue ( float newVal, float[] arrayToModify )
    {
        // Shifts every entry one place toward the front, dropping the oldest, and writes the
        // newest at the end. [1, 2, 3] plus 4 becomes [2, 3, 4]. The array is changed in place and
        // also returned.
        for ( int i = 0; i < arrayToModify.Length - 1; i++ )
        {
            arrayToModify[i] = arrayToModify[i + 1];
        }
        arrayToModify[arrayToModify.Length - 1] = newVal;
        return arrayToModify;
    }

    void ProcessMouseInput()
    {
        // convert raw input to smoothable
        if ( mouseInputMode == 0 )
        {
            // Modes 0 and 1 copy the raw input unchanged.
            cleanMouseInputX = inputMouseX;
            cleanMouseInputY = inputMouseY;
        }
        // convert smooth input to local floats
        else if ( mouseInputMode == 1 )
        {
            cleanMouseInputX = inputMouseX;
            cleanMouseInputY = inputMouseY;
        }

        // advanced smoothing
        else if ( mouseInputMode == 2 )
        {

            if ( mouseInputsX == null )
            {
                mouseInputsX = new float[mouseSmoothSteps];
                mouseInputsY = new float[mouseSmoothSteps];
            }

            // guard against updateing the smooth steps on the fly
            if ( mouseInputsX.Length != mouseSmoothSteps )
            {
                // Recreating the buffers clears their history, so the average restarts from zeros.
                mouseInputsX = new float[mouseSmoothSteps];
                mouseInputsY = new float[mouseSmoothSteps];
            }

            // Moving average over 16 frames: a single 16-unit spike appears as 1 unit for 16
            // frames.
            mouseInputsX = AddValueToQueue( inputMouseX, mouseInputsX );
            mouseInputsY = AddValueToQueue( inputMouseY, mouseInputsY );
            cleanMouseInputX = GetAverage( mouseInputsX );
            cleanMouseInputY = GetAverage( mouseInputsY );
        }

        // convert clean input to dynamic
        if ( dynamicSensitivityXY == Vector2.zero )
        {
            // A zero per-axis vector selects the uniform scalar, and any non-zero vector scales
            // each axis separately.
            cleanMouseInputX *= dynamicSensitivity;
            cleanMouseInputY *= dynamicSensitivity;
        }
        else
        {
            cleanMouseInputX *= dynamicSensitivityXY.x;
            cleanMouseInputY *= dynamicSensitivityXY.y;
        }


        // Holding the right mouse button with the cinema camera on freezes horizontal input.
        if ( Input.GetKey( KeyCode.Mouse1 ) && CinemaCam.isEnabled )
            cleanMouseInputX = 0;

        // Normalised input is scaled by the zero-g sensitivity.
        normalizedMouseInput = new Vector2( cleanMouseInputX * mouseSensitivityZeroGrav, cleanMouseInputY * mouseSensitivityZeroGrav );
    }

    public void AddExternalForce ( Vector3 newForce )
    {
        // Forces are ignored while walking on a spider surface, while landing on one and while
        // kinematic, so pushes cannot peel a player off walls or move a hidden one.
        if ( currentPlayerState == PlayerState.Spider ||
            currentPlayerState == PlayerState.NormGravToSpider ||
            currentPlayerState == PlayerState.ZeroGravToSpider ||
            currentPlayerState == PlayerState.kinematic )
        {
            return;
        }

        // Added to the accumulator and applied on the next movement step, scaled by the fixed
        // delta time.
        externalForce += newForce;
    }

    public void AddExternalAreaImpulseForce ( Vector3 newForce )
    {
        if ( currentPlayerState == PlayerState.Spider ||
            currentPlayerState == PlayerState.NormGravToSpider ||
            currentPlayerState == PlayerState.ZeroGravToSpider ||
            currentPlayerState == PlayerState.kinematic )
        {
            return;
        }

        // The owner applies area pushes directly. A non-owner copy forwards the push to the
        // server, which relays it to the owner through AddRemoteExternalAreaImpulseForce.
        if ( isMine )
        {
            externalForce += newForce;
        }
        else
        {
            NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "AddRemoteExternalAreaImpulseForce", NetworkSerializer.sVector3(newForce) );
        }
    }

    public void AddRemoteExternalAreaImpulseForce (byte[] newForceBytes)
    {
        if ( currentPlayerState == PlayerState.Spider ||
            currentPlayerState == PlayerState.NormGravToSpider ||
            currentPlayerState == PlayerState.ZeroGravToSpider ||
            currentPlayerState == PlayerState.kinematic )
        {
            return;
        }

        // The same state filter runs on every hop. Only the owner decodes and applies the force,
        // and the server just relays the bytes to clients.
        if ( isMine )
        {
            Vector3 newForce = NetworkSerializer.dVector3( newForceBytes );
            externalForce += newForce;
        }
        else if ( UDPManager.isServer == true )
        {
            NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "AddRemoteExternalAreaImpulseForce", newForceBytes );
        }
    }

    public void AddExternalImpulse ( Vector3 newForce )
    {
        if ( currentPlayerState == PlayerState.Spider ||
            currentPlayerState == PlayerState.NormGravToSpider ||
            currentPlayerState == PlayerState.ZeroGravToSpider ||
            currentPlayerState == PlayerState.kinematic )
        {
            return;
        }

        // Changes velocity immediately rather than being scaled by time like externalForce.
        currentVelocity += newForce;
    }

    public void SetExternalForce ( Vector3 externForce )
    {
        // Replaces any pushes accumulated so far instead of adding to them.
        externalForce = externForce;
    }


    void MovePlayer()
    {
        Vector3 lastPos = transform.position;

        // A NaN component makes Unity's Vector3 comparison false, so this branch runs only for a
        // valid velocity.
        if ( currentVelocity == currentVelocity )
        {
            // The Rigidbody velocity is zeroed and then set with VelocityChange. This makes the
            // body move at exactly currentVelocity for the step, whatever physics left there.
            transform.GetComponent<Rigidbody>().velocity = Vector3.zero;
            transform.GetComponent<Rigidbody>().AddForce( currentVelocity, ForceMode.VelocityChange );
        }
        else
        {
            Debug.Log("MovePlayer ignored because NaN");
            Debug.Log(currentVelocity.ToString());
            currentVelocity = Vector3.zero;
        }

        // Change in velocity since the last MovePlayer call.
        currentAcceleration = currentVelocity - lastVelocity;

        // The ground-mode speedometer ignores vertical speed by removing the component along
        // chassis up.
        if ( currentPlayerState == PlayerState.NormGrav )
        {
            Vector3 planarSpeed = currentVelocity - (Vector3.Dot( currentVelocity, chasis.up )
                * chasis.up);
            float speed = planarSpeed.magnitude;
            hudMgr.OnSpeedChanged(speed);
        }
        else if ( currentPlayerState == PlayerState.ZeroGrav )
            hudMgr.OnSpeedChanged(currentVelocity.magnitude);
        
        
        // Position is read before physics moves the body this step, so this measures movement
        // along up during the previous step.
        verticalMovement = Vector3.Dot( transform.position - lastPosition,
                                        transform.up );
        lastVelocity = currentVelocity;
        lastPosition = transform.position;

    }

    void OrientedAim( float horizontalAim, float verticalAim)
    {
        // just in case
        if ( Cursor.lockState != CursorLockMode.Locked )
            return;

        // When invertY is set, vertical input is negated before the pitch is accumulated.
        if ( invertY )
            verticalAim *= -1f;
        // Mouse-up lowers the value; for example input 3 at sensitivity 1 and factor 1 lowers
        // pitch by 3 degrees.
        cumulativeVerticalMouseMovement += -verticalAim * mouseSensitivityNormGravY * mouseSensitivityFactor;
        // The ±90 clamp stops the aim from flipping over the top or bottom.
        cumulativeVerticalMouseMovement = Mathf.Clamp(cumulativeVerticalMouseMovement, -90, 90);


        aimPivot.localEulerAngles = new Vector3( cumulativeVerticalMouseMovement, 0, 0);
        // Yaw turns the whole ship around its own up axis, and pitch lives only on the aim pivot.
        transform.RotateAroundLocal( transform.up, horizontalAim * mouseSensitivityNormGravX * mouseSensitivityFactor);

        hudMgr.UpdateFieldIcons();
    }

    /// <summary>
    /// Builds planar accelerations along the chassis and returns them as (side, forward). Opposing
    /// keys, or no key while grounded or in Spider, return FindVectorDrag braking. Airborne with no
    /// key returns 0, so momentum is kept.
    /// </summary>
    Vector2 GetMovementVector(float acceleration, float maxSpeed, bool moveForward, bool moveBackward, bool moveLeft, bool moveRight)
    {
        float acForward = 0;
        float acSide = 0;


        if ( moveForward && moveBackward )
        {
            if ( isGrounded || currentPlayerState == PlayerState.Spider )
                acForward = FindVectorDrag( chasis.forward );
        }
        else if ( moveForward )
        {
            acForward = CompensateAcceleration(chasis.forward, acceleration);
        }
        else if ( moveBackward )
        {
            // CompensateAcceleration returns a positive magnitude for the backward direction, and
            // the negation makes it point backward along the forward axis.
            acForward = -CompensateAcceleration(-chasis.forward, acceleration);
        }
        else if ( isGrounded || currentPlayerState == PlayerState.Spider )
            acForward = FindVectorDrag( chasis.forward );



        // The side axis follows the same rules as the forward axis, with chassis right in place of
        // forward.
        if ( moveLeft && moveRight )
        {
            if ( isGrounded || currentPlayerState == PlayerState.Spider )
                acSide = FindVectorDrag( chasis.right );
        }
        else if ( moveLeft )
        {
            acSide = -CompensateAcceleration(-chasis.right, acceleration);

        }
        else if ( moveRight )
        {
            acSide = CompensateAcceleration(chasis.right, acceleration);

        }
        else if ( isGrounded || currentPlayerState == PlayerState.Spider )
            acSide = FindVectorDrag( chasis.right );
        return new Vector2( acSide, acForward );
    }


    /// <summary>
    /// Compensates the acceleration based on the angle between the thrust direction and current velocity.
    /// Shouldn't be applied to drag / decel
    /// </summary>
    /// <returns>The acceleration.</returns>
    /// <param name="direction">Direction.</param>
    /// <param name="accel">Accel.</param>
    float CompensateAcceleration(Vector3 direction, float accel)
    {
        // estimate angle between thrust vector and current movement
        float angleBetweenVectors = ( Mathf.Acos( Vector3.Dot( (direction * accel).normalized,
                                                               currentVelocity.normalized ) ) / Mathf.PI );

        // Acos returns NaN when rounding pushes the dot slightly past ±1. That case is treated as
        // moving in the same direction, with no boost. A zero velocity normalises to a zero
        // vector, giving a dot of 0 and a fraction of 0.5.
        if ( float.IsNaN( angleBetweenVectors ) )
        {
            angleBetweenVectors = 0;
        }

        // The fraction is 0 when thrusting along the motion and 1 when directly against it. It
        // maps to a 1× to 6× multiplier, so a reversal gets 6×, a perpendicular push or a start
        // from rest gets 3.5×, and a push along current motion gets 1×.
        float modifier = Mathf.Lerp( 1f, 6f, angleBetweenVectors );

        float adjustedAccel = accel * modifier;

        return adjustedAccel;
    }

    float FindVectorDrag(Vector3 direction)
    {
        // Velocity component along the axis being braked.
        float d = Vector3.Dot(currentVelocity, direction);
        if (d > 0)
        {
            // Braking never overshoots. With a deceleration of 0.16, a component of 1.0 loses 0.16
            // this step, while a component of 0.1 loses exactly 0.1 and stops.
            if (d - spiderDeceleration < 0) return -d;
            else return -spiderDeceleration;
        }
        else if (d < 0)
        {
            if (d + spiderDeceleration > 0) return -d;
            else return spiderDeceleration;
        }
        return 0;
    }

    void OnCollisionEnter(Collision col)
    {
        // For one frame after a speed gate, collisions are ignored so the gate's velocity is not
        // replaced by the Rigidbody's.
        if ( canSetSpecialVelocity == false )
        {
            Debug.Log( "Ignore collision enter" );
            return;
        }
        else if ( preventCrazyAccel )
            hadLandingCollision = true;
        else
        {
            // During a controlled landing the collision is only recorded. Otherwise the
            // physics-resolved velocity becomes authoritative, which is how walls stop or deflect
            // the ship.
            currentVelocity = GetComponent<Rigidbody>().velocity;

            if ( currentVelocity == currentVelocity ) // check for NaN
            {

            }
            else
            {
                Debug.Log( "NaN after collisionEnter!" );
            }
        }

    }
    void OnCollisionStay (Collision col)
    {
        if ( canSetSpecialVelocity == false )
        {
            Debug.Log("Ignore collision stay");
            return;
        }

        // Unlike enter, continued contact adopts the Rigidbody velocity even during a landing.
        currentVelocity = GetComponent<Rigidbody>().velocity;

        if ( currentVelocity == currentVelocity ) // check for NaN
        {

        }
        else
        {
            Debug.Log("NaN after collisionEnter!");
        }

    }

    #region PLAYERSTATES

    #region GRAVZONE transition

    void OrientPlayerRotation(float transitionDuration)
    {
        // The correction is measured fresh each call and only part of it is applied, so each step
        // closes a share of whatever error remains.
        Vector2 rotationCorrection = GetTotalRotation();
        // transitionTimer runs from 0 to 1. Once past 1, the whole remaining correction is applied
        // and the transitional state switches to its final state.
        if (transitionTimer > 1)
        {
            chasis.Rotate(new Vector3(0, 0, rotationCorrection.x));
            chasis.Rotate(new Vector3(rotationCorrection.y, 0, 0));
            // The chassis pitched by the correction, so the aim pitch is reduced by the same
            // amount to keep the view direction unchanged.
            cumulativeVerticalMouseMovement -= rotationCorrection.y;

            // swapping here so we don't pre-emptively use spider values
            if ( currentPlayerState == PlayerState.ZeroGravToSpider )
                currentPlayerState = PlayerState.Spider;
            else if ( currentPlayerState == PlayerState.ZeroGravToNormGrav )
                currentPlayerState = PlayerState.NormGrav;
            return;
        }
        float rollCorrectionEnd = 0.7f;
        // Until timer 0.7, only roll is corrected, at a fraction of timer / 0.7; at timer 0.35
        // that is half of the remaining roll error. After that, pitch is corrected by a fraction
        // equal to the timer.
        if (transitionTimer < rollCorrectionEnd)
        {
            chasis.Rotate(new Vector3(0, 0, 
                Mathf.Lerp(0, rotationCorrection.x, transitionTimer / rollCorrectionEnd)));
        }
        else
        {
			chasis.Rotate(new Vector3(Mathf.Lerp(0, rotationCorrection.y, transitionTimer), 
                0, 0));
            cumulativeVerticalMouseMovement -= Mathf.Lerp(0, rotationCorrection.y, transitionTimer);
        }
        return;
    }

    public void EnterGravZone()
    {
        // The owner animates the reorientation. Remote copies jump straight to NormGrav below,
        // since the transition coroutine runs only for the owner.
        OnZeroGravToNormGrav();


        // Thruster effects are switched off when gravity takes over.
        thrustMgr.SetThrustersOff();
		// update the sound cue
        if (isMine == false)
        {
            loopAudioSrc.clip = movementGround;
            currentPlayerState = PlayerState.NormGrav;
        }
    }

    public void LeaveGravZone()
    {
        OnNormGravToZeroGrav();

        // update the sound cue
        if (isMine == false)
        {
            loopAudioSrc.clip = movementZeroG;
            currentPlayerState = PlayerState.ZeroGrav;
        }
    }


    /// <summary>
    /// This is used to check if we're upside down or right side up.
    /// Used to gate grav zone transition (because you can get caught exiting grav zone with 
    /// an upside down spawn).
    /// </summary>
    /// <returns>True if the alignment plane is below us</returns>
    public bool CheckIfRightsideUp()
    {
        // Casts from a point half a unit to the chassis's left, straight down its own up axis.
        // Plane.Raycast yields a positive distance only when the plane lies ahead of the ray, so a
        // positive result means the alignment plane is below the ship.
        Vector3 downDirection = -chasis.up;
        float leftDist = 0;
        float rightDist = 0;


        Vector3 currentPosLeft = chasis.TransformPoint(-Vector3.right / 2);
        Vector3 currentPosRight = chasis.TransformPoint(Vector3.right / 2);

        Ray leftRay = new Ray(currentPosLeft, downDirection);
        Ray rightRay = new Ray(currentPosRight, downDirection);

        currentAlignmentPlane.Raycast(leftRay, out leftDist);
        currentAlignmentPlane.Raycast(rightRay, out rightDist);

        if ( leftDist > 0 )
        {
            return true;
        }
        else
        {
            // opposite
            return false;
        }
    }

    public Vector2 GetTotalRotation()
    {
        // Four probes half a unit left, right, front and back of the chassis each cast down the
        // chassis's own down axis to the alignment plane. The differences in distance across the
        // 1-unit spans give the tilt.
        Vector3 downVector = -chasis.up;


        float leftDist = 0;
        float rightDist = 0;
        float upDist = 0;
        float downDist = 0;

        Vector3 currentPosLeft = chasis.TransformPoint(-Vector3.right / 2);
		Vector3 currentPosRight = chasis.TransformPoint(Vector3.right / 2);
		Vector3 currentPosUp = chasis.TransformPoint(Vector3.forward / 2);
		Vector3 currentPosDown = chasis.TransformPoint(-Vector3.forward / 2);
		

        Ray leftRay = new Ray(currentPosLeft, downVector);
        Ray rightRay = new Ray(currentPosRight, downVector);
		
		Ray upRay = new Ray(currentPosUp, downVector);
        Ray downRay = new Ray(currentPosDown, downVector);
		

        currentAlignmentPlane.Raycast(leftRay, out leftDist);
        currentAlignmentPlane.Raycast(rightRay, out rightDist);
		currentAlignmentPlane.Raycast(upRay, out upDist);
        currentAlignmentPlane.Raycast(downRay, out downDist);
		
        // Right minus left gives the roll slope, and front minus back gives the pitch slope. For
        // example, a right ray 0.5 units longer gives atan(0.5), about 26.6 degrees.
        float horizontalRotation = rightDist - leftDist;
		float verticalRotation = upDist - downDist;
        //Angular degress = 57.2958*arctan (height/width)
        float angleX = 0;
		float angleY = 0;

        // The sign tests on leftDist and upDist flip the correction when the plane is not ahead of
        // the rays, so the ship rotates the right way whether it is above or below the plane.
        if (leftDist > 0)
        {
            angleX = (180 / Mathf.PI) * Mathf.Atan(horizontalRotation) * -1;
        }
        else
        {
            // opposite
            angleX = (180 / Mathf.PI) * Mathf.Atan(horizontalRotation);
        }
        if (upDist > 0)
        {
            // opposite
            angleY = (180 / Mathf.PI) * Mathf.Atan(verticalRotation);
        }
        else
        {
            angleY = (180 / Mathf.PI) * Mathf.Atan(verticalRotation) * -1;
        }
		
        // Returns (roll around z, pitch around x) in degrees, the form OrientPlayerRotation
        // applies.
        return new Vector2(angleX, angleY);
    }


    #endregion GRAVZONE transition

    #region ZEROGRAV

    void ZeroGravBoost()
    {
        if ( !canBoost )
            return;

        // Boosting is refused, with a deny sound, when pending soft damage exceeds health; 61 soft
        // against 60 health is refused.
        if ( ( int )currentSoftDamage > currentHealth )
        {
            GetComponent<AudioSource>().PlayOneShot( boostDeny );
            return;
        }

        // Boost strength comes from the burst-adjusted value, not the boostStrength field.
        float boostStrength = burstZeroBoostStrengthValue.localVal;


        // Unstabilised mode boosts along the chassis nose; stabilised mode boosts where the aim
        // pivot points.
        if ( isStabilizationEnabled == false )
        {
            float boostSpeed = Vector3.Dot( currentVelocity, chasis.forward );
            Vector3 boostVelocity = Vector3.zero;
            // The boost never slows the player. Moving forward at 80 with strength 60 keeps 80 but
            // sets the direction, while moving at 20 jumps to 60.
            if ( boostSpeed > boostStrength )
            {
                boostVelocity = chasis.forward * boostSpeed;
            }
            else
            {
                boostVelocity = chasis.forward * boostStrength;
            }
            SetSpecialVelocity( boostVelocity );
        }
        else
        {
            float boostSpeed = Vector3.Dot( currentVelocity, aimPivot.forward );
            Vector3 boostVelocity = Vector3.zero;
            if ( boostSpeed > boostStrength )
            {
                boostVelocity = aimPivot.forward * boostSpeed;
            }
            else
            {
                boostVelocity = aimPivot.forward * boostStrength;
            }
            SetSpecialVelocity( boostVelocity );
        }

        // The cost is a third of current health as soft damage, so 90 health costs 30 and drains
        // back over time.
        boostDamagePackage.softDamage = currentHealth / 3.0f;
        if ( boostDamagePackage.softDamage > 40 )
        {
            Dbug.LogError( "Boost consumed more than 40hp -- current hp: " + currentHealth);
        }
        DamageData newDamage = new DamageData( boostDamagePackage, netSyncer.owner );


        // BoostCooldown clears canBoost before its first yield, so by the time OnLocalDamage runs,
        // the hurt sound is already suppressed.
        StartCoroutine( BoostAnimation() );
        StartCoroutine( BoostCooldown() );


        GetComponent<AudioSource>().PlayOneShot( boostSfx );
        // The cost goes through the normal damage path as the player's own damage, so the server
        // treats it as soft damage.
        OnLocalDamage( newDamage );

        // Other machines play the boost effect through NetworkZeroGravBoost.
        if ( netSyncer != null )
            NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "NetworkZeroGravBoost" );
    }

    /// <summary>
    /// Non-owners play only the visual. The server also relays the call to every client.
    /// </summary>
    public void NetworkZeroGravBoost()
    {
        if ( isMine == true )
            return;

        StartCoroutine( BoostAnimation() );

        if ( UDPManager.isServer == true )
        {
            NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "NetworkZeroGravBoost" );
        }
    }

    void SlowMovement()
    {
        // Scales velocity by brakeStrength each fixed step while stop is held.
        currentVelocity = currentVelocity * brakeStrength;
    }

    void ZeroGravUpdate ()
    {
        hudMgr.UpdateSpeedometer( currentVelocity.magnitude );
        hudMgr.HidePointer();
        // The surface check runs before the boost key is read, so the spider key lands when a
        // valid surface is targeted and boosts only when none is.
        CheckForSpiderSurface();

        ThrustManager.ThrusterStatus thrustStatus = ThrustManager.ThrusterStatus.None;

        if ( inputToggleSpiderDown && currentValidSpiderSurface == null )
            ZeroGravBoost();

        if ( isStabilizationEnabled == false )
        {
            // do nothing, roll is handled as a regular rotation
        }
        else
        {
            // In stabilised mode the roll keys do an animated 180-degree flip instead of
            // continuous rolling.
            if ( inputRollLeftDown )
            {
                StartCoroutine( ZeroGravRoll180( true ) );
            }
            if ( inputRollRightDown )
            {
                StartCoroutine( ZeroGravRoll180( false ) );
            }
        }



        // Each key lights its own thruster, and stop lights all six at once for braking.
        if ( inputMoveForward || inputStop )
        {
            thrustStatus |= ThrustManager.ThrusterStatus.forward;
        }
        if ( inputMoveBackward || inputStop )
        {
            thrustStatus |= ThrustManager.ThrusterStatus.backward;
        }
        if ( inputMoveLeft || inputStop )
        {
            thrustStatus |= ThrustManager.ThrusterStatus.left;
        }
        if ( inputMoveRight || inputStop )
        {
            thrustStatus |= ThrustManager.ThrusterStatus.right;
        }
        if ( inputMoveUp || inputStop )
        {
            thrustStatus |= ThrustManager.ThrusterStatus.upward;
        }
        if ( inputMoveDown || inputStop )
        {
            thrustStatus |= ThrustManager.ThrusterStatus.downward;
        }

        // The combined bit flags go to the thrust manager for effects; OnThrusterStatusUpdate
        // decodes the same flags as an int on other machines.
        thrustMgr.SetThrusters( thrustStatus );
    }


    public void SetSelection( byte[] newStatusBytes )
    {
        if ( isMine )
            return;

        // The weapon index arrives as a 4-byte int; non-owners select it and the server relays it
        // on.
        int status = System.BitConverter.ToInt32( newStatusBytes, 0 );

        weaponMgr.SelectWeapon( status, true);

        if (UDPManager.isServer == true)
        {
            // forward newStatus
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "SetSelection", newStatusBytes);
        }
    }

    public void OnThrusterStatusUpdate(byte[] newStatusBytes)
    {
        if ( isMine )
            return;

        // The int carries the ThrusterStatus bit flags as is.
        int status = System.BitConverter.ToInt32(newStatusBytes, 0);

        ThrustManager.ThrusterStatus thrustStatus = (ThrustManager.ThrusterStatus)status;

        thrustMgr.SetThrusters(thrustStatus);

        if (UDPManager.isServer == true)
        {
            // forward newStatus
            NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "OnThrusterStatusUpdate", newStatusBytes);
        }
    }


    void ZeroGravFixedUpdate()
    {
        // Thrust integration is skipped while movement is overridden; the call below still runs.
        if ( !movementOverrided )
            ZeroGravMovement( inputMoveForward, inputMoveBackward, inputMoveLeft, inputMoveRight,
                          inputMoveUp, inputMoveDown );

        // Continuous torque rolling applies only without stabilisation.
        if ( isStabilizationEnabled == false )
        {
            ZeroGravRoll( inputRollLeft, inputRollRight );
        }
        else // handled in lateUpdate
        {
        }

    }
    void ZeroGravLateUpdate()
    {
        // Uses the sensitivity-scaled, smoothed mouse values produced in CommonUpdate.
        ZeroGravAim( cleanMouseInputX, cleanMouseInputY );
    }


    /// <summary>
    /// Rotates the transform directly, or the mode for Torque based rolling and radial rotation
    /// </summary>
    /// <param name="horizontalAim">Horizontal aim.</param>
    /// <param name="verticalAim">Vertical aim.</param>
    void ZeroGravAim(float horizontalAim, float verticalAim)
    {
        if (invertY)
            verticalAim *= -1f;

        // Stabilised mode hands off to OrientedAim, except during a 180-degree roll, which drives
        // the pitch itself.
        if ( isStabilizationEnabled )
        {
            if ( !isRollTransitioning )
                OrientedAim( horizontalAim, verticalAim );
            return;
        }
        // just in case
        if ( Cursor.lockState != CursorLockMode.Locked )
            return;

        // relative to ship
        if ( inputSpinning )
        {
            // MX = 1 : CW = -1
            float roll = -horizontalAim * spinSensitivityModifier;

            // With spinning held, horizontal mouse movement becomes roll around the nose scaled by
            // spinSensitivityModifier, and vertical movement still pitches.
            transform.rotation *= Quaternion.Euler( -verticalAim * mouseSensitivityZeroGrav * mouseSensitivityFactor, 0, roll );
        }
        else
        {
            // absolty
            transform.rotation *= Quaternion.Euler( -verticalAim * mouseSensitivityZeroGrav * mouseSensitivityFactor,
                                                     horizontalAim * mouseSensitivityZeroGrav * mouseSensitivityFactor, 0);
        }

            // Free aiming turns the whole ship, and the field icons are refreshed after each turn.
            hudMgr.UpdateFieldIcons();
    }



    public float spinSensitivityModifier = 1;

    IEnumerator DelayedSpeedGateRoutine (float speedVal, SpeedGate speedGate)
    {
        // Waits a frame at a time until the movement override ends, then applies the gate as if it
        // had just been entered.
        while ( movementOverrided )
        {
            yield return null;
        }
        OnEnterSpeedGate(speedVal, speedGate);
    }

    public void OnEnterSpeedGate (float speedVal, SpeedGate speedGate)
    {
        if ( !movementOverrided )
        {
            // Gates launch the player off the ground.
            if ( isGrounded )
                isGrounded = false;
            canSetSpecialVelocity = true;
            float ogSpeed = currentVelocity.magnitude;
            // The result points along the aim pivot at the larger of current and gate speed:
            // moving at 30 through an 80 gate gives 80, and moving at 100 keeps 100 but is
            // redirected.
            SetSpecialVelocity( aimPivot.forward.normalized * Mathf.Max( ogSpeed, speedVal ) );


            speedGate.PlayFireEffect(aimPivot.rotation);
            // Blocks further special velocity and collision overwrites for one frame so the gate's
            // launch survives contact.
            StartCoroutine(SpecialVelocityCooldownRoutine());
        }
        else
        {
            StartCoroutine( DelayedSpeedGateRoutine( speedVal, speedGate ) );
        }
    }

    IEnumerator SpecialVelocityCooldownRoutine()
    {
        // Stays false for exactly one frame.
        canSetSpecialVelocity = false;
        yield return null;
        canSetSpecialVelocity = true;
    }


    public void SetSpecialVelocity ( Vector3 newVel )
    {
        // Refused during the one-frame block after a gate.
        if ( canSetSpecialVelocity == false )
            return;
        // Marking the velocity as special lets ClampSpeed keep it above normalMaxSpeed until it
        // falls back under the cap.
        specialVelocity = newVel;
        currentVelocity = newVel;
    }

    //lv -- linear value should actually be the magnitude, and the modifier should be curved
    Vector3 GetForwardAcceleration ( Vector3 direction, Vector2 accelerationRange )
    {
        // Speed already along the thrust direction is mapped into comparativeSpeedRangeForward;
        // InverseLerp clamps the result to 0..1.
        float lv = Vector3.Dot( direction, currentVelocity );

        float modifier = Mathf.InverseLerp( comparativeSpeedRangeForward.x, comparativeSpeedRangeForward.y, lv );

        // While moving forward below the cap, the curve is read at a fixed 0.25 instead of the
        // speed-based value.
        if ( lv > 0 &&
            currentVelocity.sqrMagnitude < normalMaxSpeed )
        {
            modifier = .25f;
        }

        // The curve maps that position to a strength between the range's x and y.
        float result = Mathf.Lerp( accelerationRange.x, accelerationRange.y, forwardThrustStrengthCurve.Evaluate( modifier ) );


        Vector3 accel = direction * ( result );
        return accel;
    }
    Vector3 GetSideAcceleration ( Vector3 direction, Vector2 accelerationRange )
    {
        // Side, back and vertical thrust scale with total speed, not speed along the thrust
        // direction.
        float t = Mathf.InverseLerp( comparativeSpeedRangeSide.x, comparativeSpeedRangeSide.y, currentVelocity.magnitude );

        float result = Mathf.Lerp( accelerationRange.x, accelerationRange.y, sideThrustStrengthCurve.Evaluate( t ) );


        Vector3 accel = direction * ( result );
        return accel;
    }


    public void ToggleHitbox ( bool isEnabled )
    {
        hitbox.enabled = isEnabled;
    }

    public bool isStabilizationEnabled;

    void ZeroGravMovement(bool moveForward, bool moveBackward,
                        bool moveLeft, bool moveRight, bool moveUp, bool moveDown)
    {
        // Forward beats backward, left beats right and up beats down, so each axis contributes at
        // most one thrust. Backward thrust uses the side strength curve.
        Vector3 newImpulses = Vector3.zero;

        // clamp the amount each axis can contribute to make sure we are not excedding max speed
        if ( moveForward )
        {
            newImpulses += GetForwardAcceleration( transform.forward, forwardThrustStrengthRange );
        }
        else if ( moveBackward )
        {
            newImpulses += GetSideAcceleration( -transform.forward, sideThrustStrengthRange );
        }

        if ( moveLeft )
        {
            newImpulses += GetSideAcceleration( -transform.right, sideThrustStrengthRange );
        }
        else if ( moveRight )
        {
            newImpulses += GetSideAcceleration( transform.right, sideThrustStrengthRange );
        }

        if ( moveUp )
        {
            newImpulses += GetSideAcceleration( transform.up, sideThrustStrengthRange );
        }
        else if ( moveDown )
        {
            newImpulses += GetSideAcceleration( -transform.up, sideThrustStrengthRange );
        }

        // Forces gathered since the last step from the external-force methods.
        Vector3 newForces = externalForce;

        if ( newImpulses != Vector3.zero || newForces != Vector3.zero )
        {
            if ( newForces == Vector3.zero )
            {
                // Thrust alone: the result is tested first.
                Vector3 testMove = currentVelocity + newImpulses * Time.fixedDeltaTime;

                // Thrust that would add speed while already above the cap (sqrMagnitude over
                // normalMaxSpeed) only turns the velocity and keeps its magnitude.
                if ( currentVelocity.magnitude < testMove.magnitude && currentVelocity.sqrMagnitude > normalMaxSpeed )
                {
                    // tried to speed up but too fast, only redirect
                    currentVelocity = testMove.normalized * currentVelocity.magnitude;
                }
                else
                {
                    currentVelocity += newImpulses * Time.fixedDeltaTime;
                }
            }
            else if ( newImpulses == Vector3.zero )
            {
                // Forces alone are added freely and marked special, so ClampSpeed does not cut
                // back an explosion or launch pad push.
                currentVelocity += newForces * Time.fixedDeltaTime;
                SetSpecialVelocity( currentVelocity );
            }
            else
            {
                // both thrust and external forces
                currentVelocity += newForces * Time.fixedDeltaTime;

                // With both, forces go in first, then thrust is allowed only to redirect if it
                // would add speed.
                Vector3 testMove = currentVelocity + newImpulses * Time.fixedDeltaTime;
                if ( currentVelocity.magnitude < testMove.magnitude )
                {
                    currentVelocity = testMove.normalized * currentVelocity.magnitude;
                }
                else
                {
                    currentVelocity += newImpulses * Time.fixedDeltaTime;
                }

                SetSpecialVelocity( currentVelocity );
            }
        }

        if ( currentVelocity == currentVelocity ) // check for NaN
        {

        }
        else
        {
            Debug.Log( "NaN after adding impulses!" );
        }

        // Braking is applied after thrust and forces are combined, so stop still slows the player
        // while thrusting.
        if ( inputStop )
        {
            SlowMovement();
        }

        if ( currentVelocity == currentVelocity ) // check for NaN
        {

        }
        else
        {
            Debug.Log("NaN after slowing movement!");
        }

        // Forces are used once per step and then cleared.
        externalForce = Vector3.zero;
        // The speed limit is applied last, to the combined result.
        ClampSpeed();

        if ( currentVelocity == currentVelocity ) // check for NaN
        {

        }
        else
        {
            Debug.Log("NaN after clamping movement!");	
        }

        MovePlayer();
    }

    Vector3 ClampNewImpulses ( Vector3 newImpulses )
    {
        float maxSpeed = 0;
        if ( specialVelocity != Vector3.zero )
        {
            if ( currentVelocity.sqrMagnitude > normalMaxSpeed )
            {
                maxSpeed = Vector3.Dot( specialVelocity, currentVelocity );
            }
            else
            {
                specialVelocity = Vector3.zero;
                maxSpeed = normalMaxSpeed;
            }
        }
        else
            maxSpeed = normalMaxSpeed;

        Vector3 sum = newImpulses + currentVelocity;

        if ( sum.sqrMagnitude < currentVelocity.sqrMagnitude )
        {
            return newImpulses;
        }

        float origMag = currentVelocity.magnitude;
        Vector3 newSum = sum.normalized * origMag;

        return currentVelocity - newSum;
    }

    void ClampSpeed()
    {
        // Normal cap is normalMaxSpeed in squared units. While a special velocity is active and
        // speed is above the cap, the cap becomes the current squared speed itself, so boosted
        // speed is never clipped. Once speed falls back under the cap, the special state ends.
        float maxSpeed = 0;
        if ( specialVelocity != Vector3.zero )
        {
            if ( currentVelocity.sqrMagnitude > normalMaxSpeed )
            {
                float compareAngle = Vector3.Dot( specialVelocity.normalized,
                                                        currentVelocity.normalized );

                // speed is partially determined by the current velocity
                specialVelocity = currentVelocity;
                // Dot of the velocity with itself is its squared magnitude, which the comparison
                // below uses as the cap.
                maxSpeed = Mathf.Abs( Vector3.Dot( currentVelocity, currentVelocity ) );
            }
            else
            {
                specialVelocity = Vector3.zero;
                maxSpeed = normalMaxSpeed;
            }
        }
        else
            maxSpeed = normalMaxSpeed;


        float currentSpeedSmall = currentVelocity.sqrMagnitude;

        // Without special velocity, a squared speed of 900 (30 units per second) is scaled back to
        // sqrt(500), about 22.4 units per second.
        if ( currentVelocity.sqrMagnitude > maxSpeed )
        {

            currentVelocity = currentVelocity.normalized * Mathf.Sqrt(maxSpeed);

        }

        if ( currentVelocity == currentVelocity ) // check for NaN
        {

        }
        else
        {
            Debug.Log( "NaN after clamping movement!" );
            Debug.Log( "maxSpeed: " + maxSpeed );
            Debug.Log( "currentVelocity.sqrMagnitude: " + currentSpeedSmall );
        }
    }

    /// <summary>
    /// How long we are in a 0-g roll transition
    /// </summary>
    float rollTransitionDuration = .2f;
    bool canPlayLandingSound = true;

    /// <summary>
    /// Flips the ship 180 degrees around its nose over rollTransitionDuration (0.2 seconds), in
    /// per-frame steps. A second call during a flip exits at once.
    /// </summary>
    IEnumerator ZeroGravRoll180 (bool rollLeft)
    {
        if ( isRollTransitioning )
            yield break;

        isRollTransitioning = true;

        float rollProgress = 0;
        // Pitch is blended from its current value to its negation. After the ship turns over, the
        // view keeps pointing the same way in the world.
        float desiredCumulativeVerticalMouseMovement = -cumulativeVerticalMouseMovement;
        float lerper = 0;

        while ( lerper < 1 )
        {
            // Degrees per frame such that 180 degrees takes rollTransitionDuration.
            float rotationAmount = 180 * Time.deltaTime / rollTransitionDuration;

            rollProgress += rotationAmount;

            if ( rollLeft == false )
                rotationAmount *= -1;

            transform.Rotate( Vector3.forward * rotationAmount );

            // also adjust vertical mouse movement
            cumulativeVerticalMouseMovement = Mathf.Lerp( -desiredCumulativeVerticalMouseMovement, desiredCumulativeVerticalMouseMovement, lerper );
            aimPivot.localEulerAngles = new Vector3( cumulativeVerticalMouseMovement, 0, 0);

            // Advances the blend independently of the rotated angle, so frame timing can leave the
            // total slightly off 180 degrees.
            lerper += Time.deltaTime / rollTransitionDuration;

            yield return null;
        }

        // final rounding
        float finalRotation = 180 - rollProgress;
        // The last step adds whatever is left to make exactly 180 degrees; if frame steps summed
        // to 183, the correction is -3.
        rollProgress += finalRotation;
        if ( rollLeft == false )
            finalRotation *= -1;

        transform.Rotate( Vector3.forward * finalRotation );
        // Pitch is set exactly to its negated target.
        cumulativeVerticalMouseMovement = desiredCumulativeVerticalMouseMovement;
        aimPivot.localEulerAngles = new Vector3( cumulativeVerticalMouseMovement, 0, 0);

        // Clearing the flag lets OrientedAim resume and another flip start.
        isRollTransitioning = false;
    }

    void ZeroGravRoll(bool rollLeft, bool rollRight)
    {
        // The ramp rises by 4.5 per second, reaching full roll in about 0.22 seconds.
        float smoothSpeed = 4.5f;

        Vector3 rollTorque = Vector3.zero;

        float acceleration = smoothSpeed * Time.deltaTime;


        // Holding both roll keys auto-levels against groundPlane. The ray-distance difference
        // gives the tilt direction, and the first direction chosen is latched. If the sign of the
        // tilt flips, the ramp drops to 0, so the roll stops at level instead of oscillating.
        if ( rollLeft && rollRight )
        {
            // When the ship is upside down relative to world up, the probe rays point along
            // chassis up instead.
            float upness = Vector3.Dot( transform.up, Vector3.up );
            Vector3 downVector = -chasis.up;

            if ( upness > 0 )
            {
            }
            else if ( upness < 0 )
            {
                downVector = chasis.up;
            }


            float leftDist = 0;
            float rightDist = 0;

            Vector3 currentPosLeft = chasis.TransformPoint(-Vector3.right / 2);
            Vector3 currentPosRight = chasis.TransformPoint(Vector3.right / 2);

            Ray leftRay = new Ray(currentPosLeft, downVector);
            Ray rightRay = new Ray(currentPosRight, downVector);

            groundPlane.Raycast(leftRay, out leftDist);
            groundPlane.Raycast(rightRay, out rightDist);

            float rotationOffset = rightDist - leftDist;

            if ( rotationOffset < 0 )
            {
                if ( autoRollDirection == 0 )
                    autoRollDirection = 1;

                if ( autoRollDirection == 1 )
                {
                    rollAcceleration += acceleration;
                    rollAcceleration = Mathf.Clamp( rollAcceleration, 0, 1 );
                    // Auto-level rolls at up to min(rollSpeed, 8) times 2 degrees per step, so
                    // rollSpeed 5 gives up to 10.
                    rollTorque = Vector3.forward * Mathf.Min( rollSpeed, 8 ) * rollAcceleration * 2;
                }
                else
                    rollAcceleration = 0;

            }
            else if ( rotationOffset > 0 )
            {
                if ( autoRollDirection == 0 )
                    autoRollDirection = 2;

                if ( autoRollDirection == 2 )
                {
                    rollAcceleration -= acceleration;
                    rollAcceleration = Mathf.Clamp( rollAcceleration, -1, 0 );
                    rollTorque = Vector3.forward * Mathf.Min( rollSpeed, 8 ) * rollAcceleration * 2;
                }
                else
                    rollAcceleration = 0;

            }
        }
        else if ( rollLeft )
        {
            // Manual roll is rollSpeed degrees per step at full ramp (5 by default) and cancels
            // any latched auto-level direction.
            autoRollDirection = 0;
            rollAcceleration += acceleration;
            rollAcceleration = Mathf.Clamp( rollAcceleration, 0, 1 );
            rollTorque = Vector3.forward * rollSpeed * rollAcceleration;
        }
        else if ( rollRight )
        {
            autoRollDirection = 0;
            rollAcceleration -= acceleration;
            rollAcceleration = Mathf.Clamp( rollAcceleration, -1, 0 );
            rollTorque = Vector3.forward * rollSpeed * rollAcceleration;
        }
        else
        {
            autoRollDirection = 0;

            // move roll towards 0
            if ( rollAcceleration > 0 )
            {
                // With no roll keys, the ramp falls back to 0 at twice the rise rate, easing the
                // spin to a stop without flipping its sign.
                rollAcceleration -= acceleration * 2;
                if ( rollAcceleration < 0 )
                {
                    rollAcceleration = 0;
                }
            }
            else
            {
                rollAcceleration += acceleration * 2;
                if ( rollAcceleration > 0 )
                {
                    rollAcceleration = 0;
                }
            }


            rollTorque = Vector3.forward * rollSpeed * rollAcceleration;
        }

        // Rotates through the Rigidbody so the roll goes through physics rather than setting the
        // transform directly.
        GetComponent<Rigidbody>().MoveRotation( GetComponent<Rigidbody>().rotation * Quaternion.Euler( rollTorque ) );
    }

    void CheckForSpiderSurface()
    {
        // ray aiming depends on stabilization mode
        Vector3 aimVector = transform.forward;
        // The probe follows the same direction the player steers with: chassis nose without
        // stabilisation, aim pivot with it.
        if ( isStabilizationEnabled )
            aimVector = aimPivot.forward;

        // raycast out to find a surface in front of us

        RaycastHit hit;
        // Looks up to 1000 units ahead, on the spider layer only.
        if ( Physics.Raycast( transform.position, aimVector, out hit, 1000, ( int )LayerManager.spider ) )
        {
            SpiderSurface hitSurface = hit.transform.gameObject.GetComponent<SpiderSurface>();
            // The alignment plane faces along the surface's up and sits 100 units behind the hit
            // point, so transitions measure rotation against the surface's orientation.
            currentAlignmentPlane = new Plane( hitSurface.up, hit.point + -hitSurface.up * 100);

            RaycastHit hit2;
            // The player must also be within maxDistanceToChangeToSpider (50 units), measured
            // straight toward the surface along its normal on the same collider.
            if ( hit.collider.Raycast( new Ray( transform.position, -currentAlignmentPlane.normal ), out hit2, maxDistanceToChangeToSpider ) )
            {
                // Upside-down approaches are refused and the pointer is hidden.
                if ( CheckIfRightsideUp() )
                {
                    hudMgr.SetSpiderPointer( hitSurface.up );
                    // Pressing the spider key starts the landing at once.
                    if ( inputToggleSpiderDown )
                    {
                        currentValidSpiderSurface = hitSurface;
                        OnZeroGravToSpider();

                    }
                    else
                    {
                        // Holding the key while sweeping onto a newly valid surface also lands;
                        // holding it on a surface that was already valid does not.
                        bool didActivate = false;
                        if ( currentValidSpiderSurface == null && inputToggleSpider )
                            didActivate = true;

                        currentValidSpiderSurface = hitSurface;
                        if ( didActivate )
                            OnZeroGravToSpider();

                    }
                }
                else
                {
                    // Any failed check clears the chosen surface and hides the pointer and landing
                    // text.
                    currentValidSpiderSurface = null;
                    hudMgr.HideSpiderPointer();
                    landingText.text = string.Empty;
                }
            }
            else
            {
                hudMgr.HideSpiderPointer();
                landingText.text = string.Empty;
                currentValidSpiderSurface = null;
            }
        }
        else
        {
            currentValidSpiderSurface = null;
            hudMgr.HideSpiderPointer();
            landingText.text = string.Empty;

        }
    }

    #endregion

    #region NORMGRAV

    public float boostStrength = 60;

    void NormGravBoost ()
    {
        if ( !canBoost )
            return;

        // The same soft-damage gate as the zero-g boost, with a deny sound.
        if ( ( int )currentSoftDamage > currentHealth )
        {
            GetComponent<AudioSource>().PlayOneShot( boostDeny );
            return;
        }

        GetComponent<AudioSource>().PlayOneShot( boostSfx );

        // A local variable shadows the boostStrength field; the burst-adjusted value is the one
        // used.
        float boostStrength = burstNormBoostStrengthValue.localVal;


        Vector3 boostVelocity = aimPivot.forward * boostStrength;
        Vector3 finalBoostVelocity = currentVelocity;
        Vector3 newBoostVelocity = boostVelocity;

        // remove side component of current velocity
        Vector3 side = chasis.right;

        // Current sideways velocity is dropped, so a boost always cancels strafing drift.
        finalBoostVelocity -= (Vector3.Dot( finalBoostVelocity, side ) * side);


        // if we are already moving relatively in the boost dir, keep our current heading
        float fwdSign = Vector3.Dot( currentVelocity, chasis.forward );
        float fwdSignB = Vector3.Dot( boostVelocity, chasis.forward );


        // Along the forward axis, the faster of current motion and boost is kept and the other is
        // removed. Moving forward at 40 with a 60 forward boost ends at 60 forward, not 100;
        // moving at 80, the 80 is kept and the boost adds nothing forward.
        if ( fwdSign > 0 ) // we are already moving forward, boosting forward
        {
            if ( fwdSign > fwdSignB ) // our forward dir is greater than the boost dir, keep forward dir (dampen boost)
            {
                newBoostVelocity -= (Vector3.Dot( newBoostVelocity, chasis.forward ) * chasis.forward);
            }
            else if ( fwdSign < fwdSignB ) // our forward dir is less than the boost dir, keep boost dir (dampen forward)
            {
                finalBoostVelocity -= (Vector3.Dot( finalBoostVelocity, chasis.forward ) * chasis.forward);
            }
            else // stay in forward
            {
                finalBoostVelocity -= (Vector3.Dot( finalBoostVelocity, chasis.forward ) * chasis.forward);
            }
        }
        // boosting (or moving) backwards
        else if ( fwdSign < 0 )
        {
            // stay backwards
            finalBoostVelocity -= (Vector3.Dot( finalBoostVelocity, chasis.forward ) * chasis.forward);
        }
        else // direction is 0
        {

        }


        // remove up component of vectors
        float upSign = Vector3.Dot( currentVelocity, transform.up );
        float upSignB = Vector3.Dot( boostVelocity, transform.up );

        // A boost with more than 20 units per second upward lifts the player off the ground.
        if ( upSignB > 20 ) // we are boosting a lot up
            isGrounded = false;

        // The vertical axis follows the same keep-the-stronger rule when both motions point the
        // same way. Otherwise current vertical motion is dropped in favour of the boost's.
        if ( upSign > 0 && upSignB > 0 ) // we are already moving up, boosting up
        {
            if ( upSign > upSignB ) // our upward dir is greater than the boost dir, keep forward dir (dampen boost)
            {
                newBoostVelocity -= (Vector3.Dot( newBoostVelocity, chasis.up ) * chasis.up);
            }
            else if ( upSign < upSignB ) // our upward dir is less than the boost dir, keep boost dir (dampen forward)
            {
                finalBoostVelocity -= (Vector3.Dot( finalBoostVelocity, chasis.up ) * chasis.up);
            }
            else // stay in up
            {
                finalBoostVelocity -= (Vector3.Dot( finalBoostVelocity, chasis.up ) * chasis.up);
            }
        }
        // moving (or boosting) backwards
        else if ( upSign < 0 && upSignB < 0 )
        {
            if ( upSign < upSignB ) // our upward dir is greater than the boost dir, keep forward dir (dampen boost)
            {
                newBoostVelocity -= (Vector3.Dot( newBoostVelocity, chasis.up ) * chasis.up);
            }
            // our upward dir is less than the boost dir, keep boost dir (dampen forward)
            else if ( upSign > upSignB )
            {
                finalBoostVelocity -= (Vector3.Dot( finalBoostVelocity, chasis.up ) * chasis.up);
            }
            else // stay in down
            {
                finalBoostVelocity -= (Vector3.Dot( finalBoostVelocity, chasis.up ) * chasis.up);
            }
        }
        else // stay on course 
        {
            finalBoostVelocity -= (Vector3.Dot( finalBoostVelocity, chasis.up ) * chasis.up);
        }

        // set the velocity to the sum of our boost velocity and our current velocity with all the side/fwd/bwd/up/down components removed
        currentVelocity = finalBoostVelocity + newBoostVelocity;

        // The zero-g boost sets this package's soft damage from health; here the package is sent
        // with whatever soft damage it already holds.
        DamageData newDamage = new DamageData( boostDamagePackage, netSyncer.owner );


        StartCoroutine( BoostAnimation() );
        StartCoroutine( BoostCooldown() );


        // Called after BoostCooldown has cleared canBoost, which keeps the hurt sound silent.
        OnLocalDamage( newDamage );

        if ( netSyncer != null )
            NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "NetworkNormGravBoost" );
    }

    public void NetworkNormGravBoost()
    {
        if ( isMine == true )
            return;

        StartCoroutine( BoostAnimation() );

        if ( UDPManager.isServer == true )
        {
            NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "NetworkNormGravBoost" );
        }
    }

    public float boostCooldown = .5f;
    float boostBaseDamage = 35;

    IEnumerator BoostAnimation ()
    {
        // The starting colour is captured so it can be restored, leaving the effect ready for
        // reuse.
        Color startColor = boostEffectR.material.color;


        // The effect appears at the aim pivot's position and facing and stays there while the ship
        // moves on.
        boostEffectT.position = aimPivot.position;
        boostEffectT.rotation = aimPivot.rotation;

        float scaleStart = boostEffectScaleRange.x;
        float scaleEnd = boostEffectScaleRange.y;

        boostEffectT.localScale = Vector3.one * scaleStart;
        boostEffectT.gameObject.SetActive( true );
        float lerper = 0;
        while ( lerper < 1 )
        {

            // Over boostEffectDuration (0.35 seconds) the effect fades to clear and grows from 1.5
            // to 5 times its size.
            boostEffectR.material.color = Color.Lerp( startColor, Color.clear, lerper );
            boostEffectT.localScale = Vector3.one * Mathf.Lerp( scaleStart, scaleEnd, lerper );

            lerper += Time.deltaTime / boostEffectDuration;

            yield return null;
        }
        // The effect is hidden and its colour restored when the fade ends.
        boostEffectT.gameObject.SetActive( false );
        boostEffectR.material.color = startColor;
    }

    IEnumerator BoostCooldown ()
    {
        // A new boost is possible again after boostCooldown (0.5 seconds).
        canBoost = false;
        yield return new WaitForSeconds( boostCooldown );
        canBoost = true;
    }

    //vis
    public float boostEffectDuration = .35f;
    public Vector2 boostEffectScaleRange = new Vector2( 1.5f, 5 );


    void NormGravUpdate()
    {

        // Pressing jump while grounded starts a charge and clears any earlier cancel, and remote
        // copies start their charge animation.
        if ( inputMoveUpDown ) // for spider surface jumping, start charging
            if ( isGrounded )
            {
                didCancelJumpCharge = false;
                jumpCharging = true;

                if ( netSyncer != null )
                    NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "SetJumpChargeTrue");
            }

        // On the ground the spider key boosts.
        if ( inputToggleSpiderDown )
        {
            NormGravBoost();
        }

        hudMgr.HidePointer();
        Vector3 planarSpeed = currentVelocity - (Vector3.Dot( currentVelocity, chasis.up )
            * chasis.up);
        float speed = planarSpeed.magnitude;
        hudMgr.UpdateSpeedometer(speed);


        // Halt charging if player has left the ground.
        if ( jumpCharging )
        {
            // A charge fills over jumpChargeDuration; leaving the ground mid-charge cancels it
            // without a jump.
            jumpCharge += Time.deltaTime / jumpChargeDuration;
            if ( isGrounded == false ) // don't apply a jump force
            {
                jumpCharging = false;

                if ( netSyncer != null )
                    NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "SetJumpChargeFalse");
            }
        }
        else
        {
            // Without charging, the charge drains at double speed, so an abandoned 0.5-second
            // charge is gone in 0.25 seconds.
            jumpCharge -= Time.deltaTime / ( jumpChargeDuration / 2 );
        }

        jumpCharge = Mathf.Clamp01( jumpCharge );

        // Releasing jump on the ground jumps with the current charge, unless the charge was
        // cancelled, in which case the release only clears the cancel flag.
        if ( inputMoveUpUp )
        {
            if ( isGrounded && didCancelJumpCharge )
            {
                didCancelJumpCharge = false;
                return;
            }
            else if ( isGrounded ) // release upward spider jump
            {
                jumpCharging = false;

                if ( netSyncer != null )
                    NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "SetJumpChargeFalse");

                NormGravJump();

            }
        }


        //kick off upward jump, if grounded
        if ( inputMoveUp && !jumpCharging && !didCancelJumpCharge && isGrounded )
        {
            // Holding jump while grounded restarts charging even without a fresh press, for
            // example after landing.
            jumpCharging = true;
        }
    }

    public float spiderJumpSpeed = 50;

    void NormGravJump ()
    {
        // Upward speed is lerped by charge between normGravJumpForce x and y: half charge gives 65
        // with the defaults.
        currentVelocity += (chasis.up) * Mathf.Lerp( normGravJumpForce.x, normGravJumpForce.y,
                                                           Mathf.Clamp( jumpCharge, 0, 1 ) );
        isGrounded = false;

        if ( netSyncer != null )
            NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "SetIsNotGroundedJump" );

        // The landing-sound cooldown keeps the takeoff from immediately triggering a landing thud.
        StartCoroutine( LandingSoundCooldown() );
        GetComponent<AudioSource>().PlayOneShot( spiderJump );

        // Charge is used up by the jump.
        jumpCharge = 0;
    }

    void NormGravFixedUpdate()
    {
        // Ground movement is skipped while movement is overridden.
        if ( !movementOverrided )
            NormGravMovement( inputMoveForward, inputMoveBackward, inputMoveLeft, inputMoveRight,
                          inputMoveUp, inputMoveDown );
    }

    void NormGravLateUpdate()
    {
        OrientedAim( cleanMouseInputX, cleanMouseInputY );
    }

    /// <summary>
    /// Hits and origins for groundRayCount ring rays plus one centre ray in the last slot. The
    /// arrays are sized on first use.
    /// </summary>
    RaycastHit[] groundHits;
    Vector3[] groundHitOrigins;

    public int groundRayCount = 8;
    /// <summary>
    /// Ground steeper than this many degrees from the chassis's up is not treated as floor.
    /// </summary>
    public float maxSlope = 30;
    /// <summary>
    /// Hits closer than standingHeight minus maxStepUp (3 - 2 = 1 unit) are ignored as obstacles
    /// rather than floor.
    /// </summary>
    public float maxStepUp = 2;
    /// <summary>
    /// Rays reach standingHeight plus maxStepDown (4 units), so the ship can snap down steps up to
    /// 1 unit.
    /// </summary>
    public float maxStepDown = 1;

    /// <summary>
    /// Slope of the ground last accepted, in degrees.
    /// </summary>
    public float currentGroundAngle;

    /// <summary>
    /// Raycasts from the different points on the ship to the ground.
    /// Measures distance to report back.
    /// Returns the force that keeps the ship at standing height.
    /// </summary>
    /// <returns>The ground.</returns>
    Vector3 CheckForGround()
    {
        // Returns a velocity along chassis up that moves the ship to standing height in one fixed
        // step. It also handles landing and takeoff edges and their network and sound effects, and
        // returns zero when airborne.
        Vector3 force = Vector3.zero;

        if ( groundHits == null )
        {
            groundHits = new RaycastHit[groundRayCount + 1];
            groundHitOrigins = new Vector3[groundRayCount + 1];
        }

        //clear hits
        for ( int i = 0; i < groundHits.Length; i++ )
        {
            // A fresh RaycastHit has distance 0, which the loop below treats as "no hit".
            groundHits[i] = new RaycastHit();
        }

        float closestDistance = Mathf.Infinity;

        //circe the circumferance of the mech
        for ( int i = 0; i < groundRayCount; i++ )
        {
            // Spreads the rays evenly around the ring: 8 rays at 45-degree steps, 2.75 units from
            // centre, placed in chassis space.
            float angle = Mathf.Lerp( 0, 360, (float)i / groundRayCount );

            float relativeX = playerColliderRadius * Mathf.Sin( angle * Mathf.Deg2Rad );
            float relativeZ = playerColliderRadius * Mathf.Cos( angle * Mathf.Deg2Rad );

            Vector3 relativePos = new Vector3( relativeX, 0, relativeZ );

            //convert relative rim to absolute position (translate and rotate);
            relativePos = chasis.TransformPoint( relativePos );

            groundHitOrigins[i] = relativePos;

            // Floor can be on the zero, spider or non-grapple layers.
            Physics.Raycast( relativePos, -chasis.up, out groundHits[i], standingHeight+ maxStepDown, ( int )LayerManager.zero | ( int )LayerManager.spider | ( int )LayerManager.nonGrapple );

        }

        groundHitOrigins[groundHits.Length - 1] = chasis.position;
        Physics.Raycast( chasis.position, -chasis.up, out groundHits[groundHits.Length - 1], standingHeight + maxStepDown, ( int )LayerManager.zero | ( int )LayerManager.spider | ( int )LayerManager.nonGrapple );

        float angleOfSurface = 0;

        //closest hit
        for ( int i = 0; i < groundHits.Length; i++ )
        {
            if ( groundHits[i].distance != 0 )
            {
                // Of all hits farther than the step-up limit, the closest wins, and its normal
                // sets the surface angle.
                if ( groundHits[i].distance < closestDistance && groundHits[i].distance > standingHeight - maxStepUp )
                {
                    closestDistance = groundHits[i].distance;
                    angleOfSurface = Vector3.Angle( groundHits[i].normal, chasis.up );
                }
            }
        }

        // Ground counts only if a hit exists, its slope is below maxSlope, and external force
        // along up is below 60. A strong upward push therefore lifts the player off.
        if ( closestDistance != Mathf.Infinity && angleOfSurface < maxSlope && Vector3.Dot( externalForce, chasis.up) < 60f)
        {
            // ignore collision and be wall jumping if going fast enough
            Vector3 normalizedVelocity = currentVelocity.normalized;
            // Uses the direction of motion, not its speed. Climb angle is the angle of motion
            // above the plane.
            float verticalSpeed = Vector3.Dot( normalizedVelocity, chasis.up );
            float planarSpeed = ( normalizedVelocity - ( verticalSpeed * chasis.up ) ).magnitude;
            float verticalPlanarRatio = verticalSpeed / planarSpeed;

            float angularVelocity = Mathf.Atan2( verticalSpeed, planarSpeed ) * Mathf.Rad2Deg;

            // Ratio of climb angle to surface angle. On flat ground (angle 0) any climb gives
            // infinity.
            float overspeed = angularVelocity / angleOfSurface;



            // A rising, airborne ship climbing steeper than the surface is not caught by the
            // floor. On flat ground this means no landing happens while moving upward.
            if ( isGrounded == false && Vector3.Dot( currentVelocity, chasis.up ) > .1f && overspeed > 1 )
            {
                // ignore landing
            }
            else
            {
                currentGroundAngle = angleOfSurface;

                // Height error divided by the step time. A floor hit at 3.5 with standing height 3
                // at 0.02-second steps gives -25 along up, closing the 0.5-unit gap in one step.
                force = chasis.up * ( standingHeight - closestDistance ) / Time.fixedDeltaTime;

                // The first grounded step triggers the landing IK with vertical speed, the landing
                // sound, and a network notice.
                if ( isGrounded == false ) // landed
                {
                    if ( netSyncer != null )
                        NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "SetIsGrounded" );
                    playerIK.OnLanding( Vector3.Dot( currentVelocity, transform.up ) );
                    PlayLandingSound();

                    // Holding jump on landing starts a fresh charge from zero.
                    if ( inputMoveUp ) // start jump buildup if holding up when we land into a up jump
                    {
                        jumpCharging = true;
                        jumpCharge = 0;

                        if ( netSyncer != null )
                            NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "SetJumpChargeTrue");
                    }
                }

                isGrounded = true;
            }
        }
        else // no hits
        {
            // Losing ground while grounded is a takeoff, which starts the landing-sound cooldown.
            if ( isGrounded ) // takeoff
            {
                if ( netSyncer != null )
                    NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "SetIsNotGrounded" );
                StartCoroutine( LandingSoundCooldown() );
            }
            isGrounded = false;
        }
        return force;
    }

    public void SetIsNotGroundedJump ()
    {
        if ( isMine == true )
            return;

        // Remote copies play the jump sound. The server relays SetIsNotGrounded rather than this
        // call, so other clients only clear the flag.
        isGrounded = false;
        GetComponent<AudioSource>().PlayOneShot( spiderJump );

        if ( UDPManager.isServer == true )
        {
            NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "SetIsNotGrounded" );
        }
    }
    public void SetIsNotGrounded ()
    {
        if ( isMine == true )
            return;

        // Clears grounding on every non-owner copy; the server also relays it to clients.
        isGrounded = false;

        if ( UDPManager.isServer == true )
        {
            NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "SetIsNotGrounded" );
        }
    }

    public void SetIsGrounded()
    {
        if ( isMine == true )
            return;

        // Remote copies replay the landing effects; the server relays to clients.
        isGrounded = true;
        playerIK.OnLanding( Vector3.Dot( currentVelocity, transform.up ) );
        PlayLandingSound();

        if ( UDPManager.isServer == true )
        {
            NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "SetIsGrounded" );
        }
    }

    void PlayLandingSound()
    {
        // Landing sounds are blocked for 0.2 seconds after a takeoff or jump.
        if ( !canPlayLandingSound )
            return;

        GetComponent<AudioSource>().PlayOneShot(spiderLand);
    }

    IEnumerator LandingSoundCooldown()
    {
        canPlayLandingSound = false;
        yield return new WaitForSeconds(.2f);
        canPlayLandingSound = true;
    }

    void NormGravMovement( bool moveForward, bool moveBackward,
                                        bool moveLeft, bool moveRight, bool moveUp, bool moveDown)
    {
        // Planar acceleration from the keys and braking.
        Vector2 modifier = GetMovementVector(spiderAcceleration, spiderSpeed, moveForward, moveBackward, moveLeft, moveRight);

        Vector3 flatImpulse = chasis.forward * modifier.y + chasis.right * modifier.x;

        // Ground detection runs before velocity is changed, so isGrounded below reflects this
        // step.
        Vector3 groundForce = CheckForGround();

        Vector3 originalNonVertVelocity = currentVelocity - (Vector3.Dot( currentVelocity, chasis.up )
            * chasis.up);
        float originalNVMag = originalNonVertVelocity.magnitude;



        Vector3 finalVelocity = originalNonVertVelocity + flatImpulse;
        float finalVelocityMag = finalVelocity.magnitude;


        float localMoveSpeed = burstMoveSpeedValue.localVal;

        // Once both current planar speed and the new result exceed the burst move speed, the
        // impulse can only turn the motion. With a cap of 20, moving at 25 with an impulse that
        // would give 27 stays at 25. Going from 19 to 21 is allowed, because the old speed was
        // under the cap.
        if ( finalVelocityMag > localMoveSpeed && originalNVMag > localMoveSpeed )
        {
            Vector3 vector = Vector3.ClampMagnitude( finalVelocity, originalNVMag );
            flatImpulse = vector - originalNonVertVelocity;
        }

        // applying force to stay grounded;
        if ( !isGrounded )
        {
            // In the air, steering is halved and gravity adds 98.1 units per second squared along
            // currentGravityDirection.
            flatImpulse *= .5f;

            // Apply gravity
            float verticalSpeed = Vector3.Dot( currentVelocity, transform.up );

            // Gravity stops once the player falls faster than terminalVelocity along transform.up.
            if ( verticalSpeed > -terminalVelocity )
            {
                Vector3 grav = currentGravityDirection * 9.81f * 10f;
                flatImpulse += (grav * Time.fixedDeltaTime);
            }

        }
        else // grounded -- need to remove existing vertical!
        {
            // On the ground, vertical velocity is replaced by the height correction from
            // CheckForGround, so the ship neither sinks nor drifts upward.
            currentVelocity -= ( chasis.up * Vector3.Dot( currentVelocity, chasis.up ) );
            currentVelocity += groundForce;
        }


        // External forces take priority: when present, they are added over time and steering is
        // halved.
        if ( externalForce != Vector3.zero )
            currentVelocity += (externalForce * Time.fixedDeltaTime) + (flatImpulse * ( .5f ));
        else
            currentVelocity += flatImpulse;

        // Forces are consumed once per step.
        externalForce = Vector3.zero;

        MovePlayer();
    }

    #endregion

    #region SPIDER

    void SpiderJump ( bool moveForward, bool moveBackward, bool moveLeft, bool moveRight )
    {
        GetComponent<AudioSource>().PlayOneShot( spiderJump );

        // Speed already along the aim direction is the starting point for the jump.
        float currentAimSpeed = Vector3.Dot( aimPivot.forward, currentVelocity );

        // Current aim speed is mapped against spiderJumpMaxSpeedRef (500); the curve result is
        // then scaled to half that, so the curve's 0..1 output covers 0..250.
        float speedRatio = currentAimSpeed * 2 / spiderJumpMaxSpeedRef;
        float finalCurveSpeed = spiderJumpSpeedCurve.Evaluate( speedRatio ) * spiderJumpMaxSpeedRef * .5f;
        // Charge blends from current aim speed toward the curve speed. Below
        // minimumJumpChargeFactor (0.1) charge still uses 0.1, and the result is never below half
        // of minimumJumpSpeed (80).
        float finalJumpSpeed = Mathf.Max( minimumJumpSpeed / 2, Mathf.Lerp( currentAimSpeed, finalCurveSpeed,
                                                                 Mathf.Max( minimumJumpChargeFactor, jumpCharge ) ) );


        // With no direction key, or with forward, the jump goes along the aim at the larger of
        // current and jump speed. Any other direction key adds a spiderJumpSpeed (50) hop along
        // the aim's up to the current velocity.
        if ( !moveForward && !moveBackward && !moveLeft && !moveRight )
            SetSpecialVelocity( aimPivot.forward * Mathf.Max( currentAimSpeed, finalJumpSpeed ) );
        else if ( moveForward )
            SetSpecialVelocity( aimPivot.forward * Mathf.Max( currentAimSpeed, finalJumpSpeed ) );
        else
            SetSpecialVelocity( aimPivot.up * spiderJumpSpeed + currentVelocity);
        // The charge is spent and the player returns to zero-g.
        jumpCharge = 0;
        OnSpiderToZeroGrav();
    }

    void PrintJumpResult ( float startSpeed )
    {
        float speedRatio = startSpeed / spiderJumpMaxSpeedRef;
        float resultSpeed = spiderJumpSpeedCurve.Evaluate( speedRatio ) * spiderJumpMaxSpeedRef;
    }

    public AnimationCurve spiderJumpStrengthCurveFalloff;

    /// <summary>
    /// Evaluated at twice the current aim speed divided by the max reference.
    /// </summary>
    public AnimationCurve spiderJumpSpeedCurve; // "jump speed changed from previous velocity toward curve about jump max speed"
    public float maxSpiderJumpStrength = 250;
    /// <summary>
    /// Reference speed: the curve output is multiplied by half of it.
    /// </summary>
    public float spiderJumpMaxSpeedRef = 500; // max speed jump can generate -- ratio to curve

    /// <summary>
    /// Halved before use, so jumps leave at 80 or more.
    /// </summary>
    public float minimumJumpSpeed = 160;
    /// <summary>
    /// Charges below this still act as 0.1 when blending toward the curve speed.
    /// </summary>
    public float minimumJumpChargeFactor = .1f; // lower or eq jump has no effect on current speed


    void SpiderUpdate()
    {
        // The spider key leaves the surface at once.
        if ( inputToggleSpiderDown )
        {
            OnSpiderToZeroGrav();
        }

        hudMgr.UpdateSpeedometer(currentVelocity.magnitude);
        hudMgr.HideSpiderPointer();

        // Unlike ground mode, a press always starts charging, because the player counts as
        // grounded on the surface.
        if ( inputMoveUpDown ) // for spider surface jumping, start charging
        {
            didCancelJumpCharge = false;
            jumpCharging = true;

            if ( netSyncer != null )
                NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "SetJumpChargeTrue");
        }

        // Same fill and drain rates as ground mode; losing grounding cancels the charge.
        if ( jumpCharging )
        {
            jumpCharge += Time.deltaTime / jumpChargeDuration;
            if ( isGrounded == false ) // don't apply a jump force
            {
                jumpCharging = false;

                if ( netSyncer != null )
                    NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "SetJumpChargeFalse");
            }
        }
        else
        {
            jumpCharge -= Time.deltaTime / ( jumpChargeDuration / 2 );
        }

        jumpCharge = Mathf.Clamp01( jumpCharge );



        // Releasing jump fires the spider jump with the current direction keys, unless the charge
        // was cancelled.
        if ( inputMoveUpUp )
        {
            if ( didCancelJumpCharge ) // we've already lost our jump charge to say, firing
            {
                didCancelJumpCharge = false;
                return;
            }
            jumpCharging = false;

            if ( netSyncer != null )
                NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "SetJumpChargeFalse");

            // Uses the held direction keys to pick between a forward launch and a hop along the
            // aim's up.
            SpiderJump( inputMoveForward, inputMoveBackward, inputMoveLeft, inputMoveRight );

        }
    }

    void SpiderFixedUpdate()
    {
        SpiderMovement(inputMoveForward, inputMoveBackward, inputMoveLeft, inputMoveRight,
                        inputMoveUp, inputMoveDown);
    }

    void SpiderLateUpdate()
    {
        OrientedAim(cleanMouseInputX, cleanMouseInputY);
    }

    public float forceToUnGround = 10;

    bool didSlantCorrection;

    void SpiderMovement(bool moveForward, bool moveBackward,
                        bool moveLeft, bool moveRight, bool moveUp, bool moveDown)
    {
        // After a height correction, the vertical velocity it added is removed on the next step.
        // The correction then acts as a one-step move instead of a lasting drift.
        if ( didSlantCorrection )
        {
            currentVelocity -= chasis.up * Vector3.Dot( currentVelocity, chasis.up );
            didSlantCorrection = false;
        }

        Vector2 modifier = GetMovementVector(spiderAcceleration, spiderSpeed, moveForward, moveBackward, moveLeft, moveRight);

        Vector3 flatImpulse = chasis.forward * modifier.y + chasis.right * modifier.x;

        Vector3 originalNonVertVelocity = currentVelocity - (Vector3.Dot( currentVelocity, chasis.up )
            * chasis.up);
        float originalNVMag = originalNonVertVelocity.magnitude;

        // Same redirect-only clamp as ground mode: above the burst move speed, input can turn the
        // motion but not add speed.
        float finalVelocityMag = (originalNonVertVelocity + flatImpulse).magnitude;
        float localMoveSpeed = burstMoveSpeedValue.localVal;

        // clamp the movement to the current planar speed
        if ( finalVelocityMag > localMoveSpeed && originalNVMag > localMoveSpeed )
        {
            Vector3 vector = Vector3.ClampMagnitude( originalNonVertVelocity + flatImpulse, originalNonVertVelocity.magnitude );
            flatImpulse = vector - originalNonVertVelocity;
        }



        currentVelocity += flatImpulse;



        // re cent the linecast - pretend the player's velocity is about 1 step ahead
        Vector3 checkPosition = chasis.position + currentVelocity * Time.fixedDeltaTime;
        // Probing from where the ship will be next step, lifted by maximumSlope, lets it follow
        // slopes and edges before reaching them.
        Vector3 lookPoint = checkPosition + chasis.up * maximumSlope;

        RaycastHit downHit;
        Vector3 lineDirection = -chasis.up;
        // The ray reaches 2 × maximumSlope + standingHeight (5 units by default), enough to find
        // ground up to maximumSlope above or below standing height.
        float distanceToLook = (2 * maximumSlope) + standingHeight;

        if ( Physics.Raycast( lookPoint, lineDirection, out downHit, distanceToLook, ( int )( LayerManager.spider ) ) )
        {
            // A level surface hits at exactly standingHeight + maximumSlope (4 units). Any other
            // distance means the ground rises or falls ahead.
            if ( !Mathf.Approximately( downHit.distance, standingHeight + maximumSlope ) )
            {
                // move to standing height above the ground
                Vector3 correctedCheckPosition = downHit.point + chasis.up * (standingHeight);

                // A closer hit means higher ground and pushes up; a farther one pushes down. The
                // push is the gap divided by the step time. For example ground 0.5 units lower at
                // 0.02-second steps adds 25 downward.
                if ( downHit.distance - maximumSlope < standingHeight )
                {
                    currentVelocity += chasis.up * ( Vector3.Distance( checkPosition, correctedCheckPosition ) / Time.fixedDeltaTime );
                }
                else // correctFall
                {
                    currentVelocity += -chasis.up * ( Vector3.Distance( checkPosition, correctedCheckPosition ) / Time.fixedDeltaTime );
                }
                didSlantCorrection = true;
            }
            else // stay the course
            {
            }
            MovePlayer();
        }
        else
        {
            // No surface under the next position means walking off the edge. A held charge becomes
            // a jump; otherwise the player floats off into zero-g.
            if ( jumpCharging )
            {
                SpiderJump( inputMoveForward, inputMoveBackward, inputMoveLeft, inputMoveRight );
            }
            else
            {
                OnSpiderToZeroGrav();
            }
        }
    }

    #endregion

    #region GRAVZONE PLAYER STATES
    void ZeroGravToNormGravFixedUpdate()
    {
        // Ground movement, gravity included, runs during the half-second reorientation so the
        // player is already falling.
        if ( !movementOverrided )
            NormGravMovement( inputMoveForward, inputMoveBackward, inputMoveLeft, inputMoveRight,
                          inputMoveUp, inputMoveDown );
    }

    void ZeroGravToNormGravLateUpdate()
    {
        OrientedAim( cleanMouseInputX, cleanMouseInputY );
    }

    public void OnZeroGravToNormGrav()
    {
        // Re-entering while the transition runs is ignored. The IK change is applied on every
        // copy; the coroutine runs only for the owner.
        if ( currentPlayerState == PlayerState.ZeroGravToNormGrav )
            return;

        if ( isMine )
            StartCoroutine( ZeroGravToNormGravTransition() );

        playerIK.OnZeroToNormG();
    }

    /// <summary>
    /// Calls OrientPlayerRotation(transitionDuration) at 0-1 over normTransitionDuration, with the pivot values set from the grav value
    /// </summary>
    /// <returns>The grav to norm grav transition.</returns>
    IEnumerator ZeroGravToNormGravTransition()
    {
        // Plane facing against gravity, 100 units below the chassis along gravity, so rotation is
        // measured toward gravity-up.
        currentAlignmentPlane = new Plane(-currentGravityDirection, 
            chasis.position + (-currentGravityDirection * -100f));

        currentPlayerState = PlayerState.ZeroGravToNormGrav;

        if ( netSyncer != null )
            NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "SetIsNotGrounded" );

        // The transition starts airborne, and ground detection finds the floor again.
        isGrounded = false;
        // At 0.02-second steps the timer passes 1 after 25 steps; OrientPlayerRotation then
        // switches to NormGrav, which ends the loop.
        float transitionDuration = .5f;
        transitionTimer = 0;
        transitionStartTime = Time.time;

        GetComponent<AudioSource>().PlayOneShot(spiderInitiateLand);

        while (currentPlayerState == PlayerState.ZeroGravToNormGrav)
        {
            hudMgr.SetPointer(Vector3.up);
            OrientPlayerRotation(transitionDuration);
            transitionTimer += Time.fixedDeltaTime / transitionDuration;
            yield return new WaitForFixedUpdate();
        }


        // Leaving the zone mid-transition sets ZeroGrav, and the finishing snap is skipped.
        if ( currentPlayerState == PlayerState.ZeroGrav ) // left the grav zone during the transition
        {
            yield break;
        }

        // Any leftover tilt is snapped out before ground mode begins.
        Vector2 rotationCorrection = GetTotalRotation();
        chasis.Rotate(new Vector3(0, 0, rotationCorrection.x));
        chasis.Rotate(new Vector3(rotationCorrection.y, 0, 0));
        cumulativeVerticalMouseMovement -= rotationCorrection.y;

        currentPlayerState = PlayerState.NormGrav;
        loopAudioSrc.clip = movementGround;
    }

    public void OnNetworkZeroGravToSpider()
    {
        if ( isMine == true )
            return;
        // Remote copies jump straight to Spider with no animated landing.
        playerIK.OnZeroToSpider();
        loopAudioSrc.clip = movementGround;
        currentPlayerState = PlayerState.Spider;

        if ( UDPManager.isServer == true )
        {
            NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "OnNetworkZeroGravToSpider" );
        }

    }
    public void OnNetworkZeroGravToNormGrav()
    {
        if ( isMine == true )
            return;
        playerIK.OnZeroToNormG();
        loopAudioSrc.clip = movementGround;
        currentPlayerState = PlayerState.NormGrav;

        if ( UDPManager.isServer == true )
        {
            NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "OnNetworkZeroGravToNormGrav" );
        }
    }

    void OnZeroGravToSpider()
    {
        // For one second after leaving a surface, landing is refused, so the player cannot
        // immediately re-stick.
        if ( canSpiderLand == false )
            return;

        if ( netSyncer != null )
            NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "OnNetworkZeroGravToSpider" );

        // Tells other machines first, then starts the owner's landing sequence.
        StartCoroutine(ZeroGravToSpiderTransition());
        playerIK.OnZeroToSpider();
    }

    void ZeroGravToSpiderUpdate()
    {
        // Keeps the HUD pointer on the target surface's up during the landing.
        hudMgr.SetSpiderPointer(currentValidSpiderSurface.up);
    }

    void ZeroGravToSpiderFixedUpdate()
    {
    }

    void ZeroGravToSpiderLateUpdate()
    {
        OrientedAim(cleanMouseInputX, cleanMouseInputY);
    }

    /// <summary>
    /// Seconds SpiderTransitionCooldownRoutine keeps canSpiderLand false.
    /// </summary>
    float spiderTransitionCooldown = 1;
    /// <summary>
    /// Velocity last marked special, which allows ClampSpeed to exceed normalMaxSpeed.
    /// </summary>
    Vector3 specialVelocity = Vector3.zero;
    /// <summary>
    /// False for one frame after a speed gate. During that frame SetSpecialVelocity and collision
    /// velocity updates are ignored.
    /// </summary>
    bool canSetSpecialVelocity = true;
    bool canSpiderLand = true;

    IEnumerator SpiderTransitionCooldownRoutine()
    {
        // Counts lerper up to 1 over spiderTransitionCooldown seconds of frame time, then allows
        // landing again.
        canSpiderLand = false;

        float lerper = 0;
        while(lerper < 1)
        {
            lerper += Time.deltaTime / spiderTransitionCooldown;
            yield return null;
        }

        canSpiderLand = true;
    }

    IEnumerator ZeroGravToSpiderTransition()
    {

        currentPlayerState = PlayerState.ZeroGravToSpider;
        landingText.text = "--";



        // Duration comes from distance, approach speed and rotation needed. The method also
        // presets willOvershoot, averageForce and distance for Land.
        float transitionDuration = FindTransferDuration();



        loopAudioSrc.clip = movementGround;
        GetComponent<AudioSource>().PlayOneShot(spiderInitiateLand);

        transitionTimer = 0;
        currentDuration = transitionDuration;
        willOvershoot = false;
        floatTimer = 0;
        transitionStartTime = Time.time;

        // FindTransferDuration returns 9001 when the player is not above the surface. The landing
        // is dropped and the state returns to ZeroGrav.
        if ( transitionDuration == 9001 )
        {
            currentPlayerState = PlayerState.ZeroGrav;
            yield break;
        }

        while ( currentPlayerState == PlayerState.ZeroGravToSpider )
        {
            // The timer is a 0..1 fraction of the planned duration, advanced per fixed step.
            transitionTimer += Time.fixedDeltaTime / transitionDuration;
            OrientPlayerRotation( transitionDuration );

            // check that we are still above the surface
            RaycastHit hit2;

            // The surface must stay within twice maxDistanceToChangeToSpider (100 units) straight
            // along its normal, or the landing is aborted.
            if ( !currentValidSpiderSurface.GetComponent<Collider>().Raycast(new Ray(transform.position, -currentValidSpiderSurface.up),
                out hit2, maxDistanceToChangeToSpider * 2))
            {
                preventCrazyAccel = false;

                // An aborted landing that already touched something leaves at no more than 10
                // units per second.
                if ( hadLandingCollision && currentVelocity.magnitude > 10f )
                {
                    currentVelocity = Vector3.ClampMagnitude( currentVelocity, 10 );
                }

                OnSpiderToZeroGrav();
                GetComponent<AudioSource>().PlayOneShot(spiderAbort);
                yield break;
            }


            if ( currentPlayerState == PlayerState.ZeroGravToSpider ) // interrupted to do another type 
            {
                // Each step applies one slice of the braking plan and waits for the next physics
                // step.
                Land();
                yield return new WaitForFixedUpdate();
            }

        }
		
        // done landing, spider mode engaged
        preventCrazyAccel = false;
        // Landing completed: collision handling returns to normal and the player is grounded on
        // the surface.
        hadLandingCollision = false;

        GetComponent<AudioSource>().PlayOneShot(spiderLand);
        currentPlayerState = PlayerState.Spider;
        isGrounded = true;

        // Holding jump during touchdown starts a charge at once.
        if ( inputMoveUp ) // start jump buildup if holding up
        {
            jumpCharging = true;
            jumpCharge = 0;

            if ( netSyncer != null )
                NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "SetJumpChargeTrue");
        }

        yield break;
    }

    float FindTransferDuration()
    {
        float gDist = 0;

        // Returned as is when the surface cannot be found below the player, which the caller
        // treats as "abort".
        float finalTimeToLand = 9001;

        RaycastHit hit2;
        if ( currentValidSpiderSurface.GetComponent<Collider>().Raycast( new Ray( transform.position, -currentValidSpiderSurface.up),
            out hit2, maxDistanceToChangeToSpider * 2 ))
        {
            // Distance as a fraction of the 50-unit landing range; 30 units gives 0.6 seconds of
            // base time.
            gDist = hit2.distance / maxDistanceToChangeToSpider;
            // How far the ship must travel to reach standing height above the surface.
            correctionDistance = hit2.distance - standingHeight;

            distance = hit2.distance;
        }
        else
        {
            Dbug.LogError("Not above surface, can't calculate transition time -- 2do: abort");
            return 9001;
        }

        // get normalized dot between surface normal and velocity normal
        float approachSpeed = Vector3.Dot( -currentValidSpiderSurface.up, currentVelocity );
        float lerpStep = 0;

        // Not approaching the surface allows 1.5 times the distance-based time.
        if (approachSpeed <= 0) // not moving towards valid surface, force duration
        {
            lerpStep = gDist * 1.5f;
        }
        else // see if we can reach it in a similar time to gDist, and with our current speed
        {
            float sDist = correctionDistance / approachSpeed;

            // When approaching, the shorter of the distance-based time and actual travel time is
            // used: 30 units at 20 per second gives min(0.6, 27/20 = 1.35) = 0.6.
            lerpStep = Mathf.Min( gDist, sDist );
        }

        // get the rotation between current and final
        Vector2 rotationCorrection = GetTotalRotation();

        // Rotation needs its own time: roll counts 1.2 and pitch 0.2 per 180 degrees. A 90-degree
        // roll with a 45-degree pitch needs 0.6 + 0.05 = 0.65 seconds.
        float xRot = Mathf.Abs( rotationCorrection.x ) / 180;
        float yRot = Mathf.Abs( rotationCorrection.y ) / 180;// 180 is max value

        // Take the max time between rotation and distance

        float rotDuration = xRot * 1.2f + yRot * 0.2f;

        // The longer of travel and rotation time wins; in the example, 0.65 seconds.
        finalTimeToLand = Mathf.Max( lerpStep, rotDuration );

        // will we reach the surface before the transition ends?
        float speedTowardSurface = Vector3.Dot( -currentValidSpiderSurface.up, currentVelocity );
        // Approach speed of zero makes this infinite, and the overshoot test below then fails.
        float timeToSurface = distance / speedTowardSurface;

        // True only when the surface would be reached before the transition ends. Reaching it in
        // 0.5 seconds with a 0.65-second plan gives 0.65/0.15 ≈ 4.3, which triggers an emergency
        // stop at 0.5 × 0.8 = 0.4 seconds. Reaching it in 1.5 seconds gives a negative ratio and a
        // normal landing.
        if ( finalTimeToLand / ( finalTimeToLand - timeToSurface ) > 1 )
        {
            emergencyStopTime = timeToSurface * emergencyLandingRatio;
            willOvershoot = true;
        }
        else
        {
            // Constant acceleration toward the surface that, together with the current approach
            // speed, covers the distance in exactly the planned time, from d = v·t + a·t²/2. For
            // 30 units at 20 per second over 0.65 seconds, that is 2 × (30 − 13) / 0.4225 ≈ 80.5.
            averageForce = 2 * ( distance - speedTowardSurface * finalTimeToLand ) / Mathf.Pow( finalTimeToLand, 2 );
        }

        return finalTimeToLand;
    }

    /// <summary>
    /// Planned landing time, shortened once an emergency stop hands over to the normal plan.
    /// </summary>
    float currentDuration;

    /// <summary>
    /// Acceleration toward the surface that Land applies each step in a normal landing.
    /// </summary>
    float averageForce;
    /// <summary>
    /// Seconds into an emergency landing before the plan is re-evaluated.
    /// </summary>
    float emergencyStopTime;
    float distanceFactor;
    float correctionDistance;

    /// <summary>
    /// Selects the emergency braking branch in Land until the re-evaluation clears it.
    /// </summary>
    bool willOvershoot;
    float distance;

    float avgSpeedToLand;

    /// <summary>
    /// Transition progress from 0 to 1, read by OrientPlayerRotation.
    /// </summary>
    float transitionTimer;
    float transitionStartTime;

    /// <summary>
    /// Largest distance along a surface's normal from which landing may begin; aborts allow twice
    /// this.
    /// </summary>
    public float maxDistanceToChangeToSpider = 50;
    /// <summary>
    /// An emergency stop is re-evaluated at this fraction of the predicted time to reach the
    /// surface.
    /// </summary>
    public float emergencyLandingRatio = .8f;

    /// <summary>
    /// Progress through Land's current plan: seconds in emergency mode, a 0..1 fraction in normal
    /// mode.
    /// </summary>
    float floatTimer;

    /// <summary>
    /// True while a normal landing is pushing the ship; OnCollisionEnter then only records contact.
    /// </summary>
    bool preventCrazyAccel = false;

    void Land()
    {
        // Once progress reaches 1, Land stops adding force and the ship coasts until the rotation
        // finishes.
        if ( floatTimer < 1f )
        {
            if ( willOvershoot ) // doing emergency landing
            {
                // Current approach speed, read from the chassis Rigidbody rather than
                // currentVelocity.
                float speedToLand = Vector3.Dot( -currentValidSpiderSurface.up, chasis.GetComponent<Rigidbody>().velocity );

                // how far through our precalculated curve we are
                float adjustedTimer = GetCurvedHeight(floatTimer, 0, 1, emergencyStopTime);

                // how fast we should go compared to what we are going on our landing angle
                float targetSpeed = speedToLand;

                // Each step pushes away from the surface by approach speed times the eased
                // remaining share. With eased progress 0.5 and approach speed 20, it adds 10 units
                // per second away from the surface.
                float remainingMag = targetSpeed * ( 1 - adjustedTimer );
                float remainsRatio = remainingMag / targetSpeed;

                Debug.Log( "emergency landing currentVelocity: " + currentVelocity.magnitude );

                if ( adjustedTimer != 0 )
                {
                    Vector3 intendedImpulse = currentValidSpiderSurface.up * remainsRatio * speedToLand / Time.fixedDeltaTime;

                    currentVelocity += intendedImpulse * Time.fixedDeltaTime;

                    MovePlayer();
                }


                // Emergency progress is counted in seconds against emergencyStopTime.
                floatTimer += Time.fixedDeltaTime;

                // we probably won't make it -- re-eval
                if ( floatTimer > emergencyStopTime )
                {
                    // After the emergency window, distance is measured again. If the surface is no
                    // longer below, the player leaves spider mode.
                    RaycastHit hit2;
                    if ( currentValidSpiderSurface.GetComponent<Collider>().Raycast( new Ray(transform.position,
                                                                                       -currentValidSpiderSurface.up), out hit2, maxDistanceToChangeToSpider * 2 ) )
                    {
                        distance = hit2.distance;
                    }
                    else
                    {
                        OnSpiderToZeroGrav();
                    }


                    // Time already spent is taken off the plan, and the rest becomes a normal
                    // landing.
                    currentDuration = currentDuration - floatTimer; // should be close to what we estimated

                    // The new plan assumes the ship starts from rest: a = 2d / t².
                    averageForce = ( 2 * distance ) / Mathf.Pow( currentDuration, 2 ); // assume 0 final speed
                    floatTimer = 0;


                    willOvershoot = false;
                }
            }

            else // normal landing to land on 0 velocity over the precalculated time
            {
                // While the normal landing pushes, collisions only set hadLandingCollision instead
                // of overwriting velocity.
                preventCrazyAccel = true;

                Vector3 intendedImpulse = -currentValidSpiderSurface.up * averageForce;

                currentVelocity += intendedImpulse * Time.fixedDeltaTime;

                MovePlayer();

                // Progress here is a fraction of the planned duration, reaching 1 exactly at the
                // plan's end.
                floatTimer += Time.fixedDeltaTime / currentDuration;
            }
        }
    }
    float GetCurvedHeight(float currentTime, float beginningValue, float distanceTraveled, float totalDuration)
    {
        currentTime /= totalDuration;

        float squared = currentTime * currentTime;
        float cubed = squared * currentTime;

        // Cubic ease-out: t³ − 3t² + 3t equals 1 − (1 − t)³. At half time it gives 0.875, so most
        // of the change happens early. The polynomial keeps rising past t = 1, giving 2 at t = 2.
        return beginningValue + distanceTraveled * ( cubed - 3 * squared + 3 * currentTime );
    }
    #endregion

    #region TRANSISTION

    public void OnNormGravToZeroGrav()
    {
        // Ignored if already in this state.
        if ( currentPlayerState == PlayerState.NormGravToZeroGrav )
            return;
        // The owner's coroutine replaces this state with ZeroGrav before its first yield. Remote
        // copies stay in this state, which has no per-frame handler.
        currentPlayerState = PlayerState.NormGravToZeroGrav;

        if ( isMine )
            StartCoroutine( NormGravToZeroGravTransition() );

        // IK and HUD switch to zero-g; the HUD change happens only for the owner.
        playerIK.OnNormToZeroG();

        if ( isMine )
            hudMgr.OnZeroGrav();
    }

    /// <summary>
    /// Thrust strength at curve output 0 (x) and 1 (y), for forward and for side, back and vertical
    /// thrust.
    /// </summary>
    public Vector2 forwardThrustStrengthRange;
    public Vector2 sideThrustStrengthRange;

    public AnimationCurve forwardThrustStrengthCurve;
    public AnimationCurve sideThrustStrengthCurve;

    /// <summary>
    /// Speed ranges mapped to 0..1 before the thrust curves are evaluated: speed along the thrust
    /// for forward thrust, total speed for side thrust.
    /// </summary>
    public Vector2 comparativeSpeedRangeForward;
    public Vector2 comparativeSpeedRangeSide;

    IEnumerator NormGravToZeroGravTransition()
    {
        rollAcceleration = 0;
        jumpCharge = 0;
        jumpCharging = false;

        // Without stabilisation, the chassis is turned to match the aim pivot, so free flight
        // starts facing where the player was looking.
        if ( isStabilizationEnabled == false )
            ResetPivotLocalRotation();

        loopAudioSrc.clip = movementZeroG;
        GetComponent<AudioSource>().PlayOneShot(toZeroG);

        // Ground speed is marked special so ClampSpeed does not immediately cut it to the zero-g
        // cap.
        SetSpecialVelocity( currentVelocity );

        currentPlayerState = PlayerState.ZeroGrav;

        yield return null;
    }

    public void OnNetworkSpiderToZeroGrav()
    {
        if ( isMine == true )
            return;

        // Remote copies switch straight to ZeroGrav and play the zero-g IK pose; the server relays
        // to clients.
        playerIK.OnNormToZeroG();
        loopAudioSrc.clip = movementZeroG;
        currentPlayerState = PlayerState.ZeroGrav;

        if ( UDPManager.isServer == true )
        {
            NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "OnNetworkSpiderToZeroGrav" );
        }
    }

    void OnSpiderToZeroGrav()
    {
        if ( netSyncer != null )
            NetworkTrafficManager.QueueLocalRPCUpdate( netSyncer.id, "OnNetworkSpiderToZeroGrav" );

        // Tells the network first, then runs the owner-side transition, which sets ZeroGrav before
        // its first yield.
        StartCoroutine( SpiderToZeroGravTransition() );
        jumpCharge = 0;
        jumpCharging = false;

        hudMgr.OnZeroGrav();

        playerIK.OnNormToZeroG();
    }

    void SpiderToZeroGravUpdate()
    {
    }

    void SpiderToZeroGravFixedUpdate()
    {
    }

    void SpiderToZeroGravLateUpdate()
    {
    }

    IEnumerator SpiderToZeroGravTransition ()
    {
        rollAcceleration = 0;
        if ( isStabilizationEnabled == false )
            ResetPivotLocalRotation();
        loopAudioSrc.clip = movementZeroG;

        GetComponent<AudioSource>().PlayOneShot( toZeroG );
        SetSpecialVelocity( currentVelocity );

        // Starts the one-second block on landing again.
        StartCoroutine( SpiderTransitionCooldownRoutine() );

        // Forgets the surface, so the next landing must find a new target.
        currentValidSpiderSurface = null;

        currentPlayerState = PlayerState.ZeroGrav;

        yield return null;
    }

    public void ResetPivotLocalRotation ()
    {
        cumulativeVerticalMouseMovement = 0;
        Transform parentT = aimPivot.parent;
        // The pivot is detached so turning the chassis does not carry it along. It is then
        // reattached to the same parent at zero local offset, and the pitch accumulator is zeroed
        // to match.
        aimPivot.parent = null;
        chasis.rotation = aimPivot.rotation;
        aimPivot.parent = parentT;
        aimPivot.localPosition = Vector3.zero;
    }
    #endregion

    #endregion PLAYERSTATES


    #region touchpurge
    

    public void SubmitCatchupRPC(int catchupId)
    {
        // Queues this player's name into a catch-up snapshot, so a client joining later receives
        // it through SetName.
        NetworkTrafficManager.QueueRPCUpdateForCatchupSnapshot(catchupId, netSyncer.id, "SetName", NetworkSerializer.sString(this.pilotName));
    }

    void UpdateJumpChargeBar()
    {
        // The charge bar shows zero outside ground and spider modes.
        if( currentPlayerState != PlayerState.Spider && currentPlayerState != PlayerState.NormGrav )
            hudMgr.UpdateJumpChargeBar(0);
        else
            hudMgr.UpdateJumpChargeBar(jumpCharge);
    }

    void NetworkUpdate()
    {

        if ( jumpCharging ) // didn't check to see if ground jump, so spider jumps being illegal here won't matter
        {
            // Remote copies rebuild the charge from the replicated flag at the same fill and drain
            // rates as the owner, so their charge visuals follow along.
            jumpCharge += Time.deltaTime / jumpChargeDuration;
        }
        else
        {
            jumpCharge -= Time.deltaTime / ( jumpChargeDuration / 2 );
        }

        jumpCharge = Mathf.Clamp01( jumpCharge );
    }

    public void SetJumpChargeTrue ()
    {
        // Every non-owner copy, the server included, updates the flag; the server also relays it
        // to clients.
        if ( isMine == false )
            jumpCharging = true;

        if ( UDPManager.isServer == true )
        {
            NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "SetJumpChargeTrue" );
        }
    }
    public void SetJumpChargeFalse()
    {
        // Same relay pattern as SetJumpChargeTrue, clearing the flag.
        if ( isMine == false )
            jumpCharging = false;

        if ( UDPManager.isServer == true )
        {
            NetworkTrafficManager.QueueRPCUpdateForClients( netSyncer.id, "SetJumpChargeFalse" );
        }
    }
    #region gravzone state checking
    void CheckForTransition()
    {
        // On the first call, or after a manual move, the position is only recorded, so no triggers
        // are crossed.
        if(lastPosForTransitionCheck == Vector3.zero || hasBeenManuallyMoved)
        {
            lastPosForTransitionCheck = transform.position;
            hasBeenManuallyMoved = false;
            return;
        }

        // A linecast over the whole path since last frame finds triggers crossed even at speeds
        // that would skip past them in one frame.
        RaycastHit[] allHits = PRIRITIX_Utilities.LinecastAll(lastPosForTransitionCheck, transform.position, LayerManager.transitionTriggers);

        for(int i = 0; i < allHits.Length; i++)
        {
            GravityTransition gT = allHits[i].transform.gameObject.GetComponent<GravityTransition>();
            if(gT != null)
            {
                // Compares the backward path (previous minus current position) with the trigger's
                // world-space direction. A positive dot means moving against that direction, which
                // leaves the zone; otherwise the player enters it and takes its gravity direction.
                Vector3 direction = gT.transform.TransformDirection(gT.direction);
                Vector3 compare = (lastPosForTransitionCheck - transform.position).normalized;
                float dot = Vector3.Dot(compare, direction);
                if(dot > 0) // we are on the reverse path of the enter zone, exit
                {
                    LeaveGravZone();
                }
                else
                {
                    // Gravity direction must be set before EnterGravZone, which builds the
                    // alignment plane from it.
                    currentGravityDirection = gT.gravityDirection;
                    EnterGravZone();
                }
            }else {
                
                // Crossings of non-gravity triggers matter only to the owner, and only in a
                // challenge, where they are reported as gates.
                if (isMine)
                {
                    // not a grav transition issue -- gate issue
                    if ( combatMgr.challengeMgr != null )
                    {
                        ChallengeGate gate = allHits[i].transform.gameObject.GetComponent<ChallengeGate>();

                        challengeMgr.ReportGate( gate );
                    }
                    else
                    {
                        Debug.Log( "challengeMgr null, not reporting gate" );
                    }
                }
            }
        }
        // The current position becomes the start of next frame's linecast.
        lastPosForTransitionCheck = transform.position;
    }

    bool invertY;
    #endregion
    #endregion

    #region UPDATE


    void Update()
    {
        // Keeps the inherited currentHP in step with currentHealth every frame.
        currentHP = currentHealth;

        if ( isMine )
        {
            // update particles based on our speed
            if ( currentVelocity.sqrMagnitude < smoothedSpeed )
            { // slow down rapidly in low speed
                // Squared speed: particle emission drops instantly when slowing and rises
                // gradually when speeding up.
                smoothedSpeed = currentVelocity.sqrMagnitude;
            }
            else // clamp upper arc
            {
                smoothedSpeed = Mathf.Lerp( smoothedSpeed, currentVelocity.sqrMagnitude, Time.deltaTime *
                                                movementParticleSpeedSmoother );
            }
            // The range is in squared units as well. With a range of (100, 2500), a speed of 30
            // (900 squared) gives a third of maximum emission.
            float finalPercent = Mathf.Clamp01( Mathf.InverseLerp( movementParticleSpeedRange.x, movementParticleSpeedRange.y, smoothedSpeed ) );
            movementParticles.emissionRate = Mathf.Lerp( 0, movementParticleEmissionRateMax, finalPercent );
        }

        // Transition triggers and soft-damage drain run on every copy, owner or not.
        CheckForTransition();

        UpdateSoftDamage();

        // Burst mode is toggled only by the owner's key press.
        if ( inputToggleBurstDown && isMine )
        {
            burstMgr.ToggleBurstMode();
        }

        // Marks each recorded ZoneTester hit position with small green rays for debugging.
        if ( ZoneTester.lastHitPositions != null )
        {
            for ( int i = 0; i < ZoneTester.lastHitPositions.Count; i++ )
            {
                Debug.DrawRay( ZoneTester.lastHitPositions[i], Vector3.up * 1, Color.green );
                Debug.DrawRay( ZoneTester.lastHitPositions[i], Vector3.forward * 1, Color.green );
            }
        }

        // Remote copies only advance their replicated jump charge; all input and state handling is
        // owner-only.
        if ( !isMine )
        {
            NetworkUpdate();
            return;
        }

        // CommonUpdate must run first so mouse input and jump cancels are handled before the state
        // handler reads them.
        CommonUpdate();


        #region vis modes


        // Frame-rate handlers for edge-triggered input, HUD pointers and jump charging;
        // transitional states other than landing on a spider surface do nothing here.
        switch ( currentPlayerState )
        {
            case PlayerState.ZeroGrav:
                {
                    ZeroGravUpdate();
                }
                break;
            case PlayerState.NormGrav:
                {
                    NormGravUpdate();
                }
                break;
            case PlayerState.Spider:
                {
                    SpiderUpdate();
                }
                break;
            case PlayerState.ZeroGravToNormGrav:
                {
                }
                break;
            case PlayerState.ZeroGravToSpider:
                {
                    ZeroGravToSpiderUpdate();
                }
                break;
            case PlayerState.NormGravToZeroGrav:
                {
                }
                break;
            case PlayerState.NormGravToSpider:
                {
                }
                break;
            case PlayerState.SpiderToZeroGrav:
                {
                }
                break;
            case PlayerState.SpiderToNormGrav:
                {
                }
                break;
            default:
                {
                }
                break;
        }
        #endregion
    }
    #endregion
}
