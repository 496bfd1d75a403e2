/*
 * Tracks a player's credits (currentExp) and the attack, defense and speed burst levels bought
 * with them, and runs burst mode through inactive, active, halting and back to inactive. Purchases
 * and mode changes are applied on the acting machine first and then queued as RPCs by method name.
 * Each network handler returns early on the owning machine. On the server, the handler checks or
 * applies the change and rebroadcasts it to the clients. BurstInt and BurstFloat turn any
 * manager's status and levels into a stat value. The owner's Update counts down the halt and then
 * disables the burst on every machine; rings and audio follow each state change.
 */
using UnityEngine;

public class BurstManager : MonoBehaviour {

	public enum BurstStatus {inactive, active, halting};
	public enum BurstType {attack, defense, speed, blank};

	public MenuManager menuMgr;

	public int[] loadoutChangeCosts;
	
	/// <summary>
	/// Index into loadoutChangeCosts; ResetBurst sets it back to 0.
	/// </summary>
	public int currentLoadoutChangeCostIndex = 0;
	
	public AnimationCurve respawnCostCurve;
	
	/// <summary>
	/// Base costs picked by CalculateQuickRespawnCost from the local player's flag stage, then
	/// scaled by respawnCostCurve.
	/// </summary>
	public float respawnBaseCost_stage1 = 400;
	public float respawnBaseCost_stage2 = 900;
	public float respawnBaseCost_stage3 = 1300;
	/// <summary>
	/// Holds 999 until CalculateQuickRespawnCost first runs.
	/// </summary>
	public int currentQuickRespawnCost = 999;
	
	public AudioSource audioSrc;
	public AudioClip burstEnableSfx;
	public AudioClip burstDisableSfx;
	public AudioClip burstHaltSfx;
	public AudioClip burstIdleSfx;
	public AudioClip burstHaltIdleSfx;
	
	/// <summary>
	/// Ring spin rates in degrees per second about the ring's forward axis, chosen per stat level
	/// in Update; rotateSpeed3 has no default, so it is 0 unless set in the Inspector.
	/// </summary>
	public float rotateSpeed1 = 5;
	public float rotateSpeed2 = 10;
	public float rotateSpeed3;
	public float rotateSpeedHalt = 2;
	public MeshFilter burstAtkRing;
	public MeshFilter burstDefRing;
	public MeshFilter burstSpdRing;
	public Mesh burstRingMeshLevel1;
	public Mesh burstRingMeshLevel2;
	public Mesh burstRingMeshLevel3;
	/// <summary>
	/// Start overwrites the attack, defense and speed colors with the rings' material colors;
	/// haltColor keeps its assigned value.
	/// </summary>
	public Color atkColor = Color.red;
	public Color defColor = Color.blue;
	public Color spdColor = Color.yellow;
	public Color haltColor = Color.white;
	/// <summary>
	/// Seconds a halt lasts; Update drains currentHaltTimer from 1 to 0 over this time.
	/// </summary>
	public float haltDuration = 10.0f;

	public PlayerManager playerMgr;
	public BurstStatus currentBurstStatus;
	/// <summary>
	/// Per-stat level cap, so the three levels together never exceed 9 through purchases.
	/// </summary>
	int maxBurstLevel = 3;
	public int burstLevelPrice = 100;
	public int loadoutPrice = 150;
	public int respawnPrice = 50;
	
	public BurstEnableParticles burstEnableParticles;
	
	/// <summary>
	/// Credits spent on burst levels; the HUD alert shows amounts with a "cr" suffix.
	/// </summary>
	public int currentExp;
	public float defenseModifier1 = 0.1f;
	public float defenseModifier2 = 0.25f;
	public float defenseModifier3 = 0.5f;
	public int currentAtk;
	public int currentDef;
	public int currentSpd;
	/// <summary>
	/// Read by every localVal getter, so it must reference the local player's manager before any
	/// localVal is read.
	/// </summary>
	public static BurstManager _localBurstManager;
	public NetSyncer netSyncer;
	public CombatManager combatMgr;
	/// <summary>
	/// Always recomputed as currentAtk + currentDef + currentSpd after a purchase, and zeroed by
	/// OnDeath, WipeBurst and ResetBurst.
	/// </summary>
	public int currentTotalBurstLevels;
	public HUDManager hudMgr;

	public BurstFloat testFloat;
	
	/// <summary>
	/// Fraction of the halt left, from 1 at HaltBurst down to 0.
	/// </summary>
	float currentHaltTimer = 0;

[System.Serializable]
	public class BurstInt {
		public BurstType burstType;
		public int baseValue;
		public int stage1Value;
		public int stage2Value;
		public int stage3Value;
		
		/// <summary>
		/// Evaluates against any given manager, such as another player's, whereas localVal always
		/// uses _localBurstManager.
		/// </summary>
		public int remoteVal(BurstManager targetBurstManager) {
			return GetBurstValue(targetBurstManager);
		}
		public int localVal {
			get {
				return GetBurstValue(_localBurstManager);
			}
		}
		
		int GetBurstValue(BurstManager targetBurstManager) {
			if(targetBurstManager.currentBurstStatus == BurstStatus.active) {
				if(burstType == BurstType.attack) {
					if (targetBurstManager.currentAtk == 1) {
						return stage1Value;
					} else if (targetBurstManager.currentAtk == 2) {
						return stage2Value;
					} else if (targetBurstManager.currentAtk == 3) {
						return stage3Value;
					} else {
						return baseValue;
					}	
				}
				else if(burstType == BurstType.defense) {
					if (targetBurstManager.currentDef == 1) {
						return stage1Value;
					} else if (targetBurstManager.currentDef == 2) {
						return stage2Value;
					} else if (targetBurstManager.currentDef == 3) {
						return stage3Value;
					} else {
						return baseValue;
					}	
				}
				else if(burstType == BurstType.speed) {
					if (targetBurstManager.currentSpd == 1) {
						return stage1Value;
					} else if (targetBurstManager.currentSpd == 2) {
						return stage2Value;
					} else if (targetBurstManager.currentSpd == 3) {
						return stage3Value;
					} else {
						return baseValue;
					}	
				}
				else {
					return baseValue;
				}
			}
			else {
				return baseValue;
			}
		}
	}

[System.Serializable]
	public class BurstFloat {
		public BurstType burstType;
		public float baseValue;
		public float stage1Value;
		public float stage2Value;
		public float stage3Value;
		
		public float remoteVal(BurstManager targetBurstManager) {
			return GetBurstValue(targetBurstManager);
		}
		public float localVal {
			get {
				return GetBurstValue(_localBurstManager);
			}
		}
		
		float GetBurstValue(BurstManager targetBurstManager) {
			if(targetBurstManager.currentBurstStatus == BurstStatus.active) {
				if(burstType == BurstType.attack) {
					if (targetBurstManager.currentAtk == 1) {
						return stage1Value;
					} else if (targetBurstManager.currentAtk == 2) {
						return stage2Value;
					} else if (targetBurstManager.currentAtk == 3) {
						return stage3Value;
					} else {
						return baseValue;
					}	
				}
				else if(burstType == BurstType.defense) {
					if (targetBurstManager.currentDef == 1) {
						return stage1Value;
					} else if (targetBurstManager.currentDef == 2) {
						return stage2Value;
					} else if (targetBurstManager.currentDef == 3) {
						return stage3Value;
					} else {
						return baseValue;
					}	
				}
				else if(burstType == BurstType.speed) {
					if (targetBurstManager.currentSpd == 1) {
						return stage1Value;
					} else if (targetBurstManager.currentSpd == 2) {
						return stage2Value;
					} else if (targetBurstManager.currentSpd == 3) {
						return stage3Value;
					} else {
						return baseValue;
					}	
				}
				else {
					return baseValue;
				}
			}
			else {
				return baseValue;
			}
		}
	}
	
  	/// <summary>
  	/// Picks the base cost from the local player's flag stage and scales it by respawnCostCurve
  	/// evaluated at 1 minus current/total. Example: total 10, current 4 gives 0.6; at stage 2, a
  	/// curve value of 0.5 at 0.6 gives 900 × 0.5 = 450. The int cast truncates toward zero. The
  	/// cost is forced to 0 once currentRespawnTime reaches 0 or below.
  	/// </summary>
  	public void CalculateQuickRespawnCost(int totalRespawnTime, int currentRespawnTime) {

		// Fallback when the flag stage is not 1, 2 or 3.
		float stageBaseCost = 400;

		int stage = combatMgr.GetLocalPlayerFlagStage();
		if(stage == 1) {
			stageBaseCost = respawnBaseCost_stage1;
		}
		else if(stage == 2) {
			stageBaseCost = respawnBaseCost_stage2;
		}
		else if(stage == 3) {
			stageBaseCost = respawnBaseCost_stage3;
		}

		// Cast to float before dividing so the ratio is fractional rather than an integer
		// division.
		float percentRemaining = 1.0f - ((float)currentRespawnTime / (float)totalRespawnTime);

		float newCost = stageBaseCost * respawnCostCurve.Evaluate(percentRemaining);
		int newCostInt = (int)newCost;
		if(currentRespawnTime <= 0) {
			newCostInt = 0;
		}
		currentQuickRespawnCost = newCostInt;
	}
	
	/// <summary>
	/// Caches each ring's material color so EnableRemoteVisuals can restore it after
	/// HaltRemoteVisuals turns the rings white, then hides all rings until a burst is enabled.
	/// </summary>
	void Start() {

		atkColor = burstAtkRing.GetComponent<Renderer>().material.color;
		defColor = burstDefRing.GetComponent<Renderer>().material.color;
		spdColor = burstSpdRing.GetComponent<Renderer>().material.color;

		burstAtkRing.gameObject.SetActive(false);
		burstDefRing.gameObject.SetActive(false);
		burstSpdRing.gameObject.SetActive(false);

		if(playerMgr.isMine) {
			RefreshHUD();
		}
	}
	
	/// <summary>
	/// Credits are earned only while the burst is not active; halting still earns. The amount is
	/// scaled by the team's stage: stage 1 gives a third, stage 2 two thirds, and stage 3 the full
	/// amount. Example: 100 becomes 33 at stage 1 and 66 at stage 2, after truncation. A team other
	/// than 1 or 2 is treated as stage 1.
	/// </summary>
	public void EarnExp(int expToEarn) {
	

		if(combatMgr == null) {
			// Looks up combatMgr lazily by the scene object name "_Manager" when the reference was
			// not assigned.
			combatMgr = GameObject.Find("_Manager").GetComponent<CombatManager>();
		}

		if(currentBurstStatus != BurstStatus.active) {

			CombatManager.TeamStage teamStage = CombatManager.TeamStage.stage1;
			if(playerMgr.playerTeam == 1) {
				teamStage = combatMgr.teamOneStage;
			}
			else if(playerMgr.playerTeam == 2) {
				teamStage = combatMgr.teamTwoStage;
			}

			if(teamStage == CombatManager.TeamStage.stage1) {
				expToEarn = (int) (expToEarn * 0.33333334f);	
			}
			else if(teamStage == CombatManager.TeamStage.stage2) {
				expToEarn = (int) (expToEarn * 0.6666667f);	
			}

			currentExp += expToEarn;
	
			// The server's total is pushed to clients through UpdateExp, which overwrites their
			// balance.
			if(UDPManager.isServer == true) {
				NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "UpdateExp", NetworkSerializer.sInt(currentExp));
			}
		}
	}
	
	/// <summary>
	/// Deducts on the owner immediately for a responsive HUD, then asks the server to apply the
	/// same spend through OnClientSpentExp.
	/// </summary>
	public void SpendExp(int expToSpend) {
		currentExp -= expToSpend;
		RefreshHUD();
		hudMgr.AddAlert("Spent " + expToSpend + "cr");

		NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "OnClientSpentExp", NetworkSerializer.sInt(expToSpend));
	}

	/// <summary>
	/// Applies the spend only when it lies between 0 and the current balance. In both cases it
	/// sends the resulting balance to clients, so a rejected spend is overwritten there. Example:
	/// with a balance of 80, a spend of 100 leaves 80, and 80 is resent.
	/// </summary>
	public void OnClientSpentExp(byte[] expSpentBytes) {
		int expSpent = NetworkSerializer.dInt(expSpentBytes);
		if(expSpent >= 0 && expSpent <= currentExp) {
			currentExp -= expSpent;
		}
		NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "UpdateExp", NetworkSerializer.sInt(currentExp));
	}
	
	public void UpdateExp(byte[] expBytes) {
		currentExp = NetworkSerializer.dInt(expBytes);
		RefreshHUD();
	}
	
	/// <summary>
	/// Cap on total burst levels: 6 during intermission, otherwise 2, 4 or 6 for the local player's
	/// team at stage 1, 2 or 3. Any other stage value returns 404, which is above the maximum total
	/// of 9 and so does not limit purchases.
	/// </summary>
	public int GetCurrentMaxBurstLevels() {
		if(combatMgr.currentGameState == CombatManager.GameState.intermission) {
			return 6;
		}
		
		CombatManager.TeamStage teamStage = CombatManager.TeamStage.stage1;
		if(PlayerManager.localPlayerTeam == 1) {
			teamStage = combatMgr.teamOneStage;
		}
		else if(PlayerManager.localPlayerTeam == 2) {
			teamStage = combatMgr.teamTwoStage;
		}

		if (teamStage == CombatManager.TeamStage.stage1) {
			return 2;
		}
		else if (teamStage == CombatManager.TeamStage.stage2) {
			return 4;
		}
		else if (teamStage == CombatManager.TeamStage.stage3) {
			return 6;
		}
		else {
			return 404;
		}
	}
	
	/// <summary>
	/// Rejects the purchase with the error sound when credits are below the price, the burst is
	/// active, the total is at the cap, the chosen stat is already at 3, or the type is not attack,
	/// defense or speed. Halting does not block a purchase. Example: 250 credits with attack at 1
	/// gives attack 2 and 150 credits.
	/// </summary>
	public void BuyBurstLevel(int burstType) {
		
		if(currentExp < burstLevelPrice || currentBurstStatus == BurstStatus.active || currentTotalBurstLevels >= GetCurrentMaxBurstLevels()) {
			menuMgr.PlayErrorSfx();
			return;
		}
		
		if(burstType == (int)BurstType.attack && currentAtk < maxBurstLevel) {
			currentAtk += 1;
		}
		else if(burstType == (int)BurstType.defense && currentDef < maxBurstLevel) {
			currentDef += 1;
		}
		else if(burstType == (int)BurstType.speed && currentSpd < maxBurstLevel) {
			currentSpd += 1;
		}
		else {
			menuMgr.PlayErrorSfx();
			return;
		}
		
		currentTotalBurstLevels = currentAtk + currentDef + currentSpd;
		
		currentExp -= burstLevelPrice;
		RefreshHUD();
		
		menuMgr.PlayConfirmSfx();

		NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "BuyBurstLevelNetwork", NetworkSerializer.sInt(burstType));
	}
	
	/// <summary>
	/// The owner already applied the purchase in BuyBurstLevel, so it returns here. The server
	/// re-checks with CanBuyBurstLevel, which tests credits, status and the per-stat cap but not
	/// the total cap, and on rejection sends its own balance back. Non-server copies apply the
	/// level increase and price without checks.
	/// </summary>
	public void BuyBurstLevelNetwork(byte[] buyBytes) {

		if(playerMgr.isMine) {
			return;
		}

		int burstTypeInt = NetworkSerializer.dInt(buyBytes);

		if(UDPManager.isServer == true && !CanBuyBurstLevel(burstTypeInt)) {
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "UpdateExp", NetworkSerializer.sInt(currentExp));
			return;
		}

		if(burstTypeInt == (int)BurstType.attack) {
			currentAtk += 1;
		}
		else if(burstTypeInt == (int)BurstType.defense) {
			currentDef += 1;
		}
		else if(burstTypeInt == (int)BurstType.speed) {
			currentSpd += 1;
		}
		
		currentTotalBurstLevels = currentAtk + currentDef + currentSpd;
		
		currentExp -= burstLevelPrice;
		
		if(UDPManager.isServer == true) {
			// The server forwards the same bytes so every client applies the identical purchase.
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "BuyBurstLevelNetwork", buyBytes);
		}
	}
	
	/// <summary>
	/// Any value other than attack, defense or speed is refused.
	/// </summary>
	bool CanBuyBurstLevel(int burstTypeInt) {
		if(currentExp < burstLevelPrice || currentBurstStatus == BurstStatus.active) {
			return false;
		}
		if(burstTypeInt == (int)BurstType.attack) {
			return currentAtk < maxBurstLevel;
		}
		if(burstTypeInt == (int)BurstType.defense) {
			return currentDef < maxBurstLevel;
		}
		if(burstTypeInt == (int)BurstType.speed) {
			return currentSpd < maxBurstLevel;
		}
		return false;
	}
	
	/// <summary>
	/// An inactive burst with at least one level starts, and an active one halts. Halting ignores
	/// the toggle, so a halt ends only through the timer in Update, death or reset.
	/// </summary>
	public void ToggleBurstMode() {
	
		if (currentBurstStatus == BurstStatus.inactive) {
			if (currentTotalBurstLevels > 0) {
				EnableBurst();
				NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "EnableBurstNetwork");
			}
		}
		else if (currentBurstStatus == BurstStatus.active) {
			HaltBurst();
			NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "HaltBurstNetwork");
		}
		else if (currentBurstStatus == BurstStatus.halting) {
			
		}
	}
	
	/// <summary>
	/// Applies the owner's enable on other machines. The server also broadcasts a
	/// "&lt;pilotName&gt; BURST!" event built from the owning client's pilot name.
	/// </summary>
	public void EnableBurstNetwork() {

		if(playerMgr.isMine) {
			return;
		}
	
		EnableBurst();
		
		if(UDPManager.isServer == true) {
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "EnableBurstNetwork");

			string eventNotification = NetworkTrafficManager.GetClientFromOwner(playerMgr.netSyncer.owner).pilotName + " BURST!";
			NetworkTrafficManager.QueueRPCUpdateForClients(0, "EventNotification", NetworkSerializer.sString(eventNotification));
		}
	}
	
	public void HaltBurstNetwork() {

		if(playerMgr.isMine) {
			return;
		}
	
		HaltBurst();
		
		if(UDPManager.isServer == true) {
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "HaltBurstNetwork");
		}
	}
	
	public void DisableBurstNetwork() {

		if(playerMgr.isMine) {
			return;
		}
	
		DisableBurst();
		
		if(UDPManager.isServer == true) {
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "DisableBurstNetwork");
		}
	}
	
	/// <summary>
	/// Shows each ring with the mesh for its level, hides rings whose level is 0 or outside 1..3,
	/// and restores the cached colors that a halt replaced.
	/// </summary>
	void EnableRemoteVisuals() {
		
		burstAtkRing.gameObject.SetActive(true);
		burstDefRing.gameObject.SetActive(true);
		burstSpdRing.gameObject.SetActive(true);

		if (currentAtk == 1) {
			burstAtkRing.mesh = burstRingMeshLevel1;
		}
		else if (currentAtk == 2) {
			burstAtkRing.mesh = burstRingMeshLevel2;
		}
		else if (currentAtk == 3) {
			burstAtkRing.mesh = burstRingMeshLevel3;
		}
		else {
			burstAtkRing.gameObject.SetActive(false);
		}

		if (currentDef == 1) {
			burstDefRing.mesh = burstRingMeshLevel1;
		}
		else if (currentDef == 2) {
			burstDefRing.mesh = burstRingMeshLevel2;
		}
		else if (currentDef == 3) {
			burstDefRing.mesh = burstRingMeshLevel3;
		}
		else {
			burstDefRing.gameObject.SetActive(false);
		}

		if (currentSpd == 1) {
			burstSpdRing.mesh = burstRingMeshLevel1;
		}
		else if (currentSpd == 2) {
			burstSpdRing.mesh = burstRingMeshLevel2;
		}
		else if (currentSpd == 3) {
			burstSpdRing.mesh = burstRingMeshLevel3;
		}
		else {
			burstSpdRing.gameObject.SetActive(false);
		}

		burstAtkRing.GetComponent<Renderer>().material.color = atkColor;
		burstDefRing.GetComponent<Renderer>().material.color = defColor;
		burstSpdRing.GetComponent<Renderer>().material.color = spdColor;

	}
	
	/// <summary>
	/// Only recolors; the rings stay visible and Update keeps spinning them at rotateSpeedHalt.
	/// </summary>
	void HaltRemoteVisuals() {
	
		burstAtkRing.GetComponent<Renderer>().material.color = haltColor;
		burstDefRing.GetComponent<Renderer>().material.color = haltColor;
		burstSpdRing.GetComponent<Renderer>().material.color = haltColor;

	}
	
	void DisableRemoteVisuals() {

		burstAtkRing.gameObject.SetActive(false);
		burstDefRing.gameObject.SetActive(false);
		burstSpdRing.gameObject.SetActive(false);

	}
	
	/// <summary>
	/// The owner gets no rings here; the local variants only refresh the credit display.
	/// </summary>
	void EnableLocalVisuals() {
	
		RefreshHUD();

	}
	
	void HaltLocalVisuals() {
	
		RefreshHUD();

	}
	
	void DisableLocalVisuals() {
	
		RefreshHUD();

	}

	/// <summary>
	/// The status is set before BroadcastBurstStatus so equipment refreshing its attributes sees
	/// the new state. Audio stops the previous clip, starts the idle clip, and layers the enable
	/// sound over it as a one-shot.
	/// </summary>
	public void EnableBurst() {
		currentBurstStatus = BurstStatus.active;

		if(playerMgr.isMine) {
			EnableLocalVisuals();
		}
		else {
			EnableRemoteVisuals();
		}

		BroadcastBurstStatus();

		audioSrc.Stop();
		audioSrc.clip = burstIdleSfx;
		audioSrc.Play();
		audioSrc.PlayOneShot(burstEnableSfx);
	}

	public void RefreshHUD() {
		if(playerMgr.isMine) {
			menuMgr.UpdateCurrentCredits(currentExp);
		}
	}
	
	/// <summary>
	/// Sends RefreshBurstAttributes to equipment slots 0 to 3, so currentEquip needs at least four
	/// entries.
	/// </summary>
	void BroadcastBurstStatus() {
		for (int i = 0; i < 4; i++) {
			playerMgr.weaponMgr.currentEquip[i].SendMessage("RefreshBurstAttributes");
		}
	}

	//++++++++++++++++++++++++++++++HALT
	public void HaltBurst() {
		// Starting at 1, the timer drains by deltaTime / haltDuration per frame. Example: with
		// haltDuration 10 at 60 fps, each frame removes about 0.00167, so the timer reaches 0
		// after about 10 seconds.
		currentHaltTimer = 1;
		currentBurstStatus = BurstStatus.halting;
		
		if(playerMgr.isMine) {
			HaltLocalVisuals();
		}
		else {
			HaltRemoteVisuals();
		}
		
		BroadcastBurstStatus();
		
		audioSrc.Stop();
		audioSrc.clip = burstHaltIdleSfx;
		audioSrc.Play();
		audioSrc.PlayOneShot(burstHaltSfx);
	}
	
	//++++++++++++++++++++++++++++++DISABLE
	public void DisableBurst() {
		// Levels are kept, so a later enable reuses them. Only the disable one-shot plays, with no
		// idle clip.
		currentHaltTimer = 0.0f;
		currentBurstStatus = BurstStatus.inactive;
		
		if(playerMgr.isMine) {
			DisableLocalVisuals();
		}
		else {
			DisableRemoteVisuals();

		}
		
		BroadcastBurstStatus();

		audioSrc.Stop();
		audioSrc.PlayOneShot(burstDisableSfx);
	}

	
	void Update() {
		
		// The countdown runs only on the owner; other copies stay halting until
		// DisableBurstNetwork arrives. The HUD receives the remaining fraction, which can dip
		// slightly below 0 on the final frame.
		if(currentBurstStatus == BurstStatus.halting && playerMgr.isMine) {
			//TIMER COUNTDOWN
			currentHaltTimer -= (Time.deltaTime / haltDuration);
			hudMgr.UpdateBurstProgress(currentHaltTimer);	
			
			if(currentHaltTimer <= 0) {
				//DISABLE BURST
				DisableBurst();
				NetworkTrafficManager.QueueLocalRPCUpdate(netSyncer.id, "DisableBurstNetwork");
			}
		}
		
		// Runs on every copy: each ring spins at the speed for its stat's level while active, and
		// all three spin at rotateSpeedHalt while halting.
		if(currentBurstStatus == BurstStatus.active) {
			//SPINNING VISUALS
 			if(currentAtk == 1) { 
				burstAtkRing.transform.Rotate(Vector3.forward * Time.deltaTime * rotateSpeed1);
			}
			else if(currentAtk == 2) {
				burstAtkRing.transform.Rotate(Vector3.forward * Time.deltaTime * rotateSpeed2);
			}
			else if(currentAtk == 3) {
				burstAtkRing.transform.Rotate(Vector3.forward * Time.deltaTime * rotateSpeed3);
			}
			else {
				//don't do anything
			}
			
			if(currentDef == 1) { 
				burstDefRing.transform.Rotate(Vector3.forward * Time.deltaTime * rotateSpeed1);
			}
			else if(currentDef == 2) {
				burstDefRing.transform.Rotate(Vector3.forward * Time.deltaTime * rotateSpeed2);
			}
			else if(currentDef == 3) {
				burstDefRing.transform.Rotate(Vector3.forward * Time.deltaTime * rotateSpeed3);
			}
			else {
				//don't do anything
			}
			
			if(currentSpd == 1) { 
				burstSpdRing.transform.Rotate(Vector3.forward * Time.deltaTime * rotateSpeed1);
			}
			else if(currentSpd == 2) {
				burstSpdRing.transform.Rotate(Vector3.forward * Time.deltaTime * rotateSpeed2);
			}
			else if(currentSpd == 3) {
				burstSpdRing.transform.Rotate(Vector3.forward * Time.deltaTime * rotateSpeed3);
			}
			else {
				//don't do anything
			}

		}
		else if(currentBurstStatus == BurstStatus.halting) {
			burstAtkRing.transform.Rotate(Vector3.forward * Time.deltaTime * rotateSpeedHalt);
			burstDefRing.transform.Rotate(Vector3.forward * Time.deltaTime * rotateSpeedHalt);
			burstSpdRing.transform.Rotate(Vector3.forward * Time.deltaTime * rotateSpeedHalt);
		}
	}
	
	/// <summary>
	/// Levels are lost on death only when the burst is active or halting; an inactive player keeps
	/// bought levels. Clients are told to do the same through WipeBurst.
	/// </summary>
	public void OnDeath() {

		if(currentBurstStatus != BurstStatus.inactive) {
			currentAtk = currentDef = currentSpd = currentTotalBurstLevels = 0;
			
			DisableBurst();
			
			NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "WipeBurst");

		}

	}
	
	/// <summary>
	/// Client-side counterpart of OnDeath: clears all levels and disables the burst.
	/// </summary>
	public void WipeBurst() {

		currentAtk = currentDef = currentSpd = currentTotalBurstLevels = 0;
		DisableBurst();
	}
	
	/// <summary>
	/// Clears credits, levels and the loadout change index, and returns the burst to inactive.
	/// </summary>
	public void ResetBurst() {
		currentExp = 0;
		currentAtk = 0;
		currentDef = 0;
		currentSpd = 0;
		currentTotalBurstLevels = 0;
		currentExp = 0;

		DisableBurst();
		
		currentLoadoutChangeCostIndex = 0;
		
		if(playerMgr.isMine) {
			RefreshHUD();
		}
	}
	
	/// <summary>
	/// Resets this copy, then has every client run ResetBurst.
	/// </summary>
	public void ResetBurstServer() {
		ResetBurst();
		NetworkTrafficManager.QueueRPCUpdateForClients(netSyncer.id, "ResetBurst");
	}
}
