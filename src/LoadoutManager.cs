/*
 * Builds a player's four held items from prefab indices and keeps that choice in step across the
 * network. A selection is staged in the current slots, from saved preferences, a digit string or a
 * received message. ChangeLoadout turns it into spawned objects that reuse the network sync ids of
 * the items they replace, then copies it into the active slots. The owning client sends its
 * applied loadout as an RPC, and the server applies received loadouts and forwards them to
 * clients. On clients it also counts item usage and reports a per-minute rate signed by the match
 * result.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;

using ProtoBuf;

public class LoadoutManager : MonoBehaviour {
	public WeaponManager weaponMgr;

	public Transform heldHub;
	public GameObject[] weaponPrefabs;
	public GameObject[] equipmentPrefabs;
	public string[] weaponSelection;
	public string[] equipmentSelection;

	/// <summary>
	/// Staged selection: indices into weaponPrefabs for slots 0 and 1 and into equipmentPrefabs for
	/// slots 2 and 3; the defaults 0,1,0,1 match the first-run saved values.
	/// </summary>
	public int currentSlot0,
	currentSlot1 = 1,
	currentSlot2,
	currentSlot3 = 1;

	/// <summary>
	/// Selection last applied by ChangeLoadout; comparing it with the current slots tells whether a
	/// staged change is waiting.
	/// </summary>
	public int activeSlot0,
	activeSlot1 = 1,
	activeSlot2,
	activeSlot3 = 1;

	public int slotZeroNetsyncerId = -1;

	public CombatManager combatMgr;

	public Text loadoutMenuErrorText;

	private Loadout currentLoadout;

	/// <summary>
	/// Set when the experience cost is charged during play; every ChangeLoadout clears it.
	/// </summary>
	public bool paidForLoadoutChange = false;

    /// <summary>
    /// Counts LogWeaponUsage calls per item name, is created on first use, and is read by
    /// CalculateEquippableWinRate.
    /// </summary>
    public Dictionary<string, int> equippableUsageDict;

    public void LogWeaponUsage(string equippableNameToLog) {
        // Usage is tracked only when isServer is false.
        if (UDPManager.isServer != false) return;
        
        if (equippableUsageDict == null) equippableUsageDict = new Dictionary<string, int>();

        if (equippableUsageDict.ContainsKey(equippableNameToLog)) {
            equippableUsageDict[equippableNameToLog]++;
        } else {
            equippableUsageDict.Add(equippableNameToLog, 1);
        }
    }

    public void CalculateEquippableWinRate(float gameTimer, bool lost) {
        if (UDPManager.isServer != false) return;

        if (equippableUsageDict == null) equippableUsageDict = new Dictionary<string, int>();

        // Whole elapsed minutes, truncated, taking gameTimer as seconds remaining: with a 10
        // minute limit and 150 seconds left, (600 - 150) / 60 = 7.5 becomes 7.
        int minutesPlayed = (int)((combatMgr.timeLimitMinutes * 60f - gameTimer) / 60f);
        float realMinutesPlayed = minutesPlayed;

        foreach (KeyValuePair<string, int> entry in equippableUsageDict)
        {
            // Uses per minute played: 14 uses over 7 minutes gives 2, sent as -2 after a loss.
            float margin = entry.Value / realMinutesPlayed;
            if (lost) margin *= -1f;

            PRIRITIXAnalytics.CustomEvent("EquippableWinRate", new Dictionary<string, object>{
                {
                    "name",
                    entry.Key
                },
                {
                    "margin",
                    margin
                }
            });
        }
    }

	private void SaveLocalLoadout () {
	}

	private void LoadLocalLoadout () {
	}

	void Start () {
		// Only the owning player reads saved preferences; other copies are set through
		// NetworkChangeLoadout.
		if (weaponMgr.playerMgr.isMine == false) return;

		// On first run the saved keys get the same 0,1,0,1 defaults as the fields, so the reads
		// below find values.
		if (PlayerPrefs.HasKey("SavedLoadoutSlot0") == false) {
			PlayerPrefs.SetInt("SavedLoadoutSlot0", 0);
			PlayerPrefs.SetInt("SavedLoadoutSlot1", 1);
			PlayerPrefs.SetInt("SavedLoadoutSlot2", 0);
			PlayerPrefs.SetInt("SavedLoadoutSlot3", 1);
		}

		currentSlot0 = PlayerPrefs.GetInt("SavedLoadoutSlot0");
		currentSlot1 = PlayerPrefs.GetInt("SavedLoadoutSlot1");
		currentSlot2 = PlayerPrefs.GetInt("SavedLoadoutSlot2");
		currentSlot3 = PlayerPrefs.GetInt("SavedLoadoutSlot3");
		ChangeLoadout();
	}

	void Update () {
	}

	/// <summary>
	/// Persists the staged slots for the owning player only; with forceChange it also applies them,
	/// otherwise they wait in the current slots.
	/// </summary>
	public void SaveLoadout (bool forceChange = false) {
		if (weaponMgr.playerMgr.isMine) {
			PlayerPrefs.SetInt("SavedLoadoutSlot0", currentSlot0);
			PlayerPrefs.SetInt("SavedLoadoutSlot1", currentSlot1);
			PlayerPrefs.SetInt("SavedLoadoutSlot2", currentSlot2);
			PlayerPrefs.SetInt("SavedLoadoutSlot3", currentSlot3);
		}

		if (forceChange) {
			ChangeLoadout();
		}
	}

	public bool CheckForNewLoadout () {
		if (currentSlot0 != activeSlot0 || currentSlot1 != activeSlot1 || currentSlot2 != activeSlot2 || currentSlot3 != activeSlot3) {
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Four slot digits in order, so active slots 0,1,0,1 give "0101"; SwitchLoadouts reads the
	/// same layout.
	/// </summary>
	public string GetCurrentLoadoutString () {
		return activeSlot0.ToString() + activeSlot1.ToString() + activeSlot2.ToString() + activeSlot3.ToString();
	}

	public void SwitchLoadouts (string newLoadout) {
		if (GetCurrentLoadoutString() == newLoadout || newLoadout == string.Empty) return;

		// Each character is parsed as one digit, so "1203" stages weapons 1 and 2 and equipment 0
		// and 3, and this path reaches only indices 0 to 9.
		char[] loadout = newLoadout.ToCharArray();

		currentSlot0 = int.Parse(loadout[0].ToString());
		currentSlot1 = int.Parse(loadout[1].ToString());
		currentSlot2 = int.Parse(loadout[2].ToString());
		currentSlot3 = int.Parse(loadout[3].ToString());
		ChangeLoadout();
	}

	/// <summary>
	/// Replaces the held items in an order the sync depends on: record the old sync ids, destroy,
	/// spawn, hand over the weapon manager, then publish and mark the selection active.
	/// </summary>
	public void ChangeLoadout () {
		if (weaponMgr.playerMgr.isMine) {
			for (int i = 0; i < combatMgr.menuMgr.hasChangedLoadoutItems.Length; i++) {
				combatMgr.menuMgr.hasChangedLoadoutItems[i] = false;
			}
		}
		
		paidForLoadoutChange = false;
		
		weaponMgr.ResetWeapons();
		
		// Sync-list positions of the old items, recorded before they are destroyed so the
		// replacements can take the same ids.
		int[] oldIndices = new int[4];
		// Length - 1 skips index 4, the flag, which is not recreated here and must not be
		// destroyed.
		for (int i = 0; i < weaponMgr.currentEquip.Length - 1; i++) {
			oldIndices[i] = NetworkTrafficManager.netSyncers.IndexOf(weaponMgr.currentEquip[i].GetComponent<NetSyncer>());
			Destroy(weaponMgr.currentEquip[i]);
		}
		
		// Five entries: two weapons, two equipment items, and the flag in the last slot.
		weaponMgr.currentEquip = new GameObject[5];
		
		weaponMgr.currentEquip[0] = Instantiate(weaponPrefabs[currentSlot0], heldHub.position, heldHub.rotation) as GameObject;
		weaponMgr.currentEquip[1] = Instantiate(weaponPrefabs[currentSlot1], heldHub.position, heldHub.rotation) as GameObject;
		
		weaponMgr.currentEquip[2] = Instantiate(equipmentPrefabs[currentSlot2], heldHub.position, heldHub.rotation) as GameObject;
		weaponMgr.currentEquip[3] = Instantiate(equipmentPrefabs[currentSlot3], heldHub.position, heldHub.rotation) as GameObject;
		
		weaponMgr.currentEquip[4] = weaponMgr.equippedFlag.gameObject;
		
		weaponMgr.currentEquip[0].transform.parent = heldHub;
		weaponMgr.currentEquip[1].transform.parent = heldHub;
		
		weaponMgr.currentEquip[2].transform.parent = heldHub;
		weaponMgr.currentEquip[3].transform.parent = heldHub;
		
		// Items held by other players go on the default layer; the owner's keep the prefab's
		// layer.
		if (weaponMgr.playerMgr.isMine == false) {
			weaponMgr.currentEquip[0].transform.SetLayer(LayerManager.defaultLayer);
			weaponMgr.currentEquip[1].transform.SetLayer(LayerManager.defaultLayer);
			weaponMgr.currentEquip[2].transform.SetLayer(LayerManager.defaultLayer);
			weaponMgr.currentEquip[3].transform.SetLayer(LayerManager.defaultLayer);
		}

		if (UDPManager.isServer == true || UDPManager.isServer == false) {
			// Each new item takes the old item's place in the shared sync list and the player's
			// owner, so updates addressed to the old ids reach the new objects.
			for (int i = 0; i < weaponMgr.currentEquip.Length - 1; i++) {
				NetSyncer ns = weaponMgr.currentEquip[i].GetComponent<NetSyncer>();
				ns.id = oldIndices[i];
				ns.owner = weaponMgr.playerMgr.netSyncer.owner;
				NetworkTrafficManager.netSyncers[oldIndices[i]] = ns;
			}	
		}

		// Each item gets its weapon manager before ResyncWeapons runs.
		weaponMgr.currentEquip[0].SendMessage("SetWeaponManager", weaponMgr);
		weaponMgr.currentEquip[1].SendMessage("SetWeaponManager", weaponMgr);

		weaponMgr.currentEquip[2].SendMessage("SetWeaponManager", weaponMgr);
		weaponMgr.currentEquip[3].SendMessage("SetWeaponManager", weaponMgr);

		weaponMgr.ResyncWeapons();
		weaponMgr.ResetWeapons();
		
		if (weaponMgr.playerMgr.isMine) {
			// Only a client whose player already has a sync id tells the server about the new
			// loadout.
			if (UDPManager.isServer == false && weaponMgr.playerMgr.netSyncer.id != -1) {
				Loadout newLoadout = new Loadout(currentSlot0, currentSlot1, currentSlot2, currentSlot3);
				NetworkTrafficManager.QueueLocalRPCUpdate(weaponMgr.playerMgr.netSyncer.id, "NetworkChangeLoadout", NetworkSerializer.sClass(newLoadout, typeof(Loadout)));
			}
		}
		
		// Marks the staged selection as applied, which makes CheckForNewLoadout return false
		// again.
		activeSlot0 = currentSlot0;
		activeSlot1 = currentSlot1;
		activeSlot2 = currentSlot2;
		activeSlot3 = currentSlot3;
		if (weaponMgr.playerMgr.isMine) {
			combatMgr.hudMgr.AddAlert("Changed Kit");

        	// HUD slots show each prefab's name and thumbnail; the last argument is true for the
        	// two weapon slots and false for equipment.
        	weaponMgr.hudMgr.SetEquippableVisuals(0, weaponPrefabs[currentSlot0].GetComponent<Equippable>().name, weaponPrefabs[currentSlot0].GetComponent<Equippable>().thumbnail, true);
			weaponMgr.hudMgr.SetEquippableVisuals(1, weaponPrefabs[currentSlot1].GetComponent<Equippable>().name, weaponPrefabs[currentSlot1].GetComponent<Equippable>().thumbnail, true);
			weaponMgr.hudMgr.SetEquippableVisuals(2, equipmentPrefabs[currentSlot2].GetComponent<Equippable>().name, equipmentPrefabs[currentSlot2].GetComponent<Equippable>().thumbnail, false);
			weaponMgr.hudMgr.SetEquippableVisuals(3, equipmentPrefabs[currentSlot3].GetComponent<Equippable>().name, equipmentPrefabs[currentSlot3].GetComponent<Equippable>().thumbnail, false);
		}
		
		if (weaponMgr.playerMgr.isMine) {
			loadoutMenuErrorText.text = string.Empty;
		}
	}

	/// <summary>
	/// During play this charges the current cost and sets the paid flag without changing items;
	/// during intermission it applies the loadout at no cost; other states do nothing.
	/// </summary>
	public void PayForLoadoutChange () {
		// COSTS EXP //
		if (combatMgr.currentGameState == CombatManager.GameState.game) {
			weaponMgr.playerMgr.burstMgr.SpendExp(weaponMgr.playerMgr.burstMgr.loadoutChangeCosts[weaponMgr.playerMgr.burstMgr.currentLoadoutChangeCostIndex]);
			paidForLoadoutChange = true;
			
			// Each paid change advances to the next cost and stops at the last, so with costs
			// {100, 200, 400} the third and later changes each cost 400.
			if(weaponMgr.playerMgr.burstMgr.currentLoadoutChangeCostIndex < weaponMgr.playerMgr.burstMgr.loadoutChangeCosts.Length - 1) {
				weaponMgr.playerMgr.burstMgr.currentLoadoutChangeCostIndex++;
			}
		} else if (combatMgr.currentGameState == CombatManager.GameState.intermission) {
			ChangeLoadout();
		}
	}

	public void ResyncLoadout () {
		ChangeLoadout();
	}

	/// <summary>
	/// Resends the applied loadout, not a staged one, and only once the player has a sync id.
	/// </summary>
	public void BroadcastLoadout () {
		if (weaponMgr.playerMgr.netSyncer.id == -1) {
			return;
		}
		
		Loadout newLoadout = new Loadout(activeSlot0, activeSlot1, activeSlot2, activeSlot3);
		NetworkTrafficManager.QueueLocalRPCUpdate(weaponMgr.playerMgr.netSyncer.id, "NetworkChangeLoadout", NetworkSerializer.sClass(newLoadout, typeof(Loadout)));
	}

	[ProtoContract (SkipConstructor = true)] 
	public class Loadout {
		[ProtoMember (1)] public int slot0;
		[ProtoMember (2)] public int slot1 = 1;
		[ProtoMember (3)] public int slot2;
		[ProtoMember (4)] public int slot3 = 1;
		
		public Loadout (int Slot0, int Slot1, int Slot2, int Slot3) {
			slot0 = Slot0;
			slot1 = Slot1;
			slot2 = Slot2;
			slot3 = Slot3;
		}
	}

	/// <summary>
	/// Rejects a null message or any index outside its prefab array, so a received loadout can't
	/// index past the arrays in ChangeLoadout.
	/// </summary>
	private bool IsLoadoutInRange (Loadout l) {
		return l != null
			&& l.slot0 >= 0 && l.slot0 < weaponPrefabs.Length
			&& l.slot1 >= 0 && l.slot1 < weaponPrefabs.Length
			&& l.slot2 >= 0 && l.slot2 < equipmentPrefabs.Length
			&& l.slot3 >= 0 && l.slot3 < equipmentPrefabs.Length;
	}

	public void NetworkChangeLoadout (byte[] loadoutBytes) {
		// The owner has already applied its own loadout locally.
		if (weaponMgr.playerMgr.isMine) return;
		
		Loadout l = (Loadout) NetworkSerializer.dClass(loadoutBytes, typeof(Loadout));
		
		if (!IsLoadoutInRange(l)) return;
		
		currentSlot0 = l.slot0;
		currentSlot1 = l.slot1;
		currentSlot2 = l.slot2;
		currentSlot3 = l.slot3;
		
		ChangeLoadout();

				
		// The server relays the original bytes to clients after applying them itself.
		if (UDPManager.isServer == true) {
			NetworkTrafficManager.QueueRPCUpdateForClients(weaponMgr.playerMgr.netSyncer.id, "NetworkChangeLoadout", loadoutBytes);
		}
	}
}
