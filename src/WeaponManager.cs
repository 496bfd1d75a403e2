/*
 * Routes one player's equipment input to the right item. Slots 1 to 4 map to currentEquip[0..3],
 * slot 5 is equippedFlag and slot 6 takes nothing out. Update turns the input flags into slot
 * selection, reload and fire messages sent with SendMessage to the active item. SelectWeapon
 * either swaps at once or puts the old item away and lets WaitForPutAway take out the new one once
 * isPuttingAway is cleared. SetSyncerIds and ResetSyncerIds give the four items consecutive
 * network syncer ids owned by the player. Selection changes, resets and reinitialisations are also
 * sent over the network as RPCs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WeaponManager : MonoBehaviour
{
    public EquippedFlag equippedFlag;

    public RectTransform customCrosshairHub;

    public Image defaultCrosshair;

    public Camera viewCamera;

    public int currentActiveWeaponSlot;

    public GameObject[] currentEquip;

    public PlayerManager playerMgr;

    public PlayerIKManager playerIkMgr;

    public HUDManager hudMgr;

    public bool inputPrimaryFire;

    public bool inputSecondaryFire;

    public bool inputPrimaryFireDown;

    public bool inputSecondaryFireDown;

    public bool inputPrimaryFireUp;

    public bool inputSecondaryFireUp;

    public bool inputWeaponSlot1Down;

    public bool inputWeaponSlot2Down;

    public bool inputWeaponSlot3Down;

    public bool inputWeaponSlot4Down;

    public bool inputWeaponSlot5Down;

    public bool inputWeaponSlotSelectUpDown;

    public bool inputWeaponSlotSelectDownDown;

    public bool inputReloadDown;

    /// <summary>
    /// True from a delayed SelectWeapon until WaitForPutAway finishes; while set, Update ignores
    /// all input.
    /// </summary>
    private bool isSwitching;

    public AnimationCurve reloadRotationCurve;

    /// <summary>
    /// Starts at -1, which SelectWeapon rejects, so SelectLastWeapon does nothing before the first
    /// switch.
    /// </summary>
    private int lastWeapon = -1;

    private int previousWeapon;

    /// <summary>
    /// Holds the four consecutive syncer ids last given to the items.
    /// </summary>
    private int[] mySyncerIds;

    /// <summary>
    /// Set only by WaitForPutAway. Nothing in this class clears it, so a delayed switch waits until
    /// other code sets it false.
    /// </summary>
    public bool isPuttingAway;

    private void Start()
    {
        // Selects slot 1 without the put-away animation; players that are not this client's own
        // are then holstered to slot 6.
        this.SelectWeapon(1, true);
        if (!this.playerMgr.isMine)
        {
            this.HolsterWeapons();
        }
    }

    public void CheckForFlag()
    {
        if (this.playerMgr.isMine)
        {
            // Only the owning client leaves the flag slot, returning to the slot held before the
            // flag was selected.
            if (this.currentActiveWeaponSlot == 5)
            {
                this.SelectLastWeapon();
            }
            this.hudMgr.SetFlagHUD(false);
        }
    }

    public void ResyncWeapons()
    {
        // When isServer has any value, the item syncer ids restart just after the player's own id.
        // For example, player id 40 gives 41 to 44.
        bool? isServer = UDPManager.isServer;
        if (isServer.HasValue)
        {
            this.ResetSyncerIds(this.playerMgr.netSyncer.id + 1);
        }

        for (int i = 0; i < this.currentEquip.Length; i++)
        {
            this.currentEquip[i].SendMessage("SetWeaponManager", this);
        }
    }

    public void SetSyncerIds(int start)
    {
        // Ids run consecutively from start, for example 10, 11, 12 and 13, and every item takes
        // the owner of the player's syncer. The items are registered, activated, told SetSyncerId,
        // and then slot 1 is selected immediately.
        this.mySyncerIds = new int[]{start,start + 1,start + 2,start + 3};

        NetSyncer primaryWeaponSyncer = this.currentEquip[0].GetComponent<NetSyncer>();
        NetSyncer secondaryWeaponSyncer = this.currentEquip[1].GetComponent<NetSyncer>();
        NetSyncer equipmentSlot3Syncer = this.currentEquip[2].GetComponent<NetSyncer>();
        NetSyncer equipmentSlot4Syncer = this.currentEquip[3].GetComponent<NetSyncer>();

        int owner = this.playerMgr.netSyncer.owner;

        primaryWeaponSyncer.id = this.mySyncerIds[0];
        primaryWeaponSyncer.owner = owner;

        secondaryWeaponSyncer.id = this.mySyncerIds[1];
        secondaryWeaponSyncer.owner = owner;

        equipmentSlot3Syncer.id = this.mySyncerIds[2];
        equipmentSlot3Syncer.owner = owner;

        equipmentSlot4Syncer.id = this.mySyncerIds[3];
        equipmentSlot4Syncer.owner = owner;

        NetworkTrafficManager.AddNetSyncer(primaryWeaponSyncer);
        NetworkTrafficManager.AddNetSyncer(secondaryWeaponSyncer);
        NetworkTrafficManager.AddNetSyncer(equipmentSlot3Syncer);
        NetworkTrafficManager.AddNetSyncer(equipmentSlot4Syncer);

        this.currentEquip[0].SetActive(true);
        this.currentEquip[1].SetActive(true);
        this.currentEquip[2].SetActive(true);
        this.currentEquip[3].SetActive(true);

        this.currentEquip[0].SendMessage("SetSyncerId");
        this.currentEquip[1].SendMessage("SetSyncerId");
        this.currentEquip[2].SendMessage("SetSyncerId");
        this.currentEquip[3].SendMessage("SetSyncerId");

        this.currentActiveWeaponSlot = 1;
        this.SelectWeapon(this.currentActiveWeaponSlot, true);
    }

    public void ResetSyncerIds(int start)
    {
        // Same steps as SetSyncerIds, except the syncers are not passed to
        // NetworkTrafficManager.AddNetSyncer.
        this.mySyncerIds = new int[] { start, start + 1, start + 2, start + 3 };

        NetSyncer primaryWeaponSyncer = this.currentEquip[0].GetComponent<NetSyncer>();
        NetSyncer secondaryWeaponSyncer = this.currentEquip[1].GetComponent<NetSyncer>();
        NetSyncer equipmentSlot3Syncer = this.currentEquip[2].GetComponent<NetSyncer>();
        NetSyncer equipmentSlot4Syncer = this.currentEquip[3].GetComponent<NetSyncer>();

        int owner = this.playerMgr.netSyncer.owner;

        primaryWeaponSyncer.id = this.mySyncerIds[0];
        primaryWeaponSyncer.owner = owner;

        secondaryWeaponSyncer.id = this.mySyncerIds[1];
        secondaryWeaponSyncer.owner = owner;

        equipmentSlot3Syncer.id = this.mySyncerIds[2];
        equipmentSlot3Syncer.owner = owner;

        equipmentSlot4Syncer.id = this.mySyncerIds[3];
        equipmentSlot4Syncer.owner = owner;

        this.currentEquip[0].SetActive(true);
        this.currentEquip[1].SetActive(true);
        this.currentEquip[2].SetActive(true);
        this.currentEquip[3].SetActive(true);

        this.currentEquip[0].SendMessage("SetSyncerId");
        this.currentEquip[1].SendMessage("SetSyncerId");
        this.currentEquip[2].SendMessage("SetSyncerId");
        this.currentEquip[3].SendMessage("SetSyncerId");

        this.currentActiveWeaponSlot = 1;
        this.SelectWeapon(this.currentActiveWeaponSlot, true);
    }

    private void Update()
    {
        // An open menu blocks weapon input, except in the editor.
        if (MenuManager.menuActive && !Application.isEditor)
        {
            return;
        }
        bool? isServer = UDPManager.isServer;
        // A client processes input only for the object it owns, and the server processes none.
        // When isServer has no value, input runs with no ownership check.
        if (!isServer.GetValueOrDefault() && isServer.HasValue)
        {
            if (this.gameObject.GetComponent<NetSyncer>().owner != NetworkTrafficManager.localId)
            {
                return;
            }
        }
        else
        {
            isServer = UDPManager.isServer;
            if (isServer.GetValueOrDefault() == true && isServer.HasValue)
            {
                return;
            }
        }

        if (this.isSwitching || this.playerMgr.isRespawning)
        {
            return;
        }

        // Only one selection is made per frame. Slots 1 to 4 take precedence over scroll up, then
        // scroll down, then slot 5.
        if (this.inputWeaponSlot1Down)
        {
            this.SelectWeapon(1, false);
        }
        else
        {
            if (this.inputWeaponSlot2Down)
            {
                this.SelectWeapon(2, false);
            }
            else
            {
                if (this.inputWeaponSlot3Down)
                {
                    this.SelectWeapon(3, false);
                }
                else
                {
                    if (this.inputWeaponSlot4Down)
                    {
                        this.SelectWeapon(4, false);
                    }
                    else
                    {
                        if (this.inputWeaponSlotSelectUpDown)
                        {
                            // Scrolling up reaches slot 5 only when the fifth HUD loadout block is
                            // active; otherwise it stops at 4.
                            if (this.hudMgr.loadoutBlocks[4].gameObject.activeInHierarchy)
                            {
                                if (this.currentActiveWeaponSlot < 5)
                                {
                                    this.SelectWeapon(this.currentActiveWeaponSlot + 1, false);
                                }
                            }
                            else
                            {
                                if (this.currentActiveWeaponSlot < 4)
                                {
                                    this.SelectWeapon(this.currentActiveWeaponSlot + 1, false);
                                }
                            }
                        }

                        else
                        {
                            if (this.inputWeaponSlotSelectDownDown)
                            {
                                if (this.currentActiveWeaponSlot > 1)
                                {
                                    this.SelectWeapon(this.currentActiveWeaponSlot - 1, false);
                                }
                            }
                            else
                            {
                                if (this.inputWeaponSlot5Down)
                                {
                                    this.SelectWeapon(5, false);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Slots beyond currentEquip.Length, such as the flag, the holster slot and the 9001
        // placeholder when four items are equipped, get no reload.
        if (this.inputReloadDown && this.currentActiveWeaponSlot <= this.currentEquip.Length)
        {
            this.currentEquip[this.currentActiveWeaponSlot - 1].SendMessage("OnReload");
        }

        // The fire flags are checked separately, so a start, continue and end can all be sent in
        // the same frame.
        if (this.inputPrimaryFireDown == true)
        {
            this.PrimaryFireStart();
        }

        if (this.inputPrimaryFire == true)
        {
            this.PrimaryFireContinue();
        }

        if (this.inputPrimaryFireUp == true)
        {
            this.PrimaryFireEnd();
        }

        if (this.inputSecondaryFireDown == true)
        {
            this.SecondaryFireStart();
        }

        if (this.inputSecondaryFire == true)
        {
            this.SecondaryFireContinue();
        }

        if (this.inputSecondaryFireUp == true)
        {
            this.SecondaryFireEnd();
        }
    }

    private void PrimaryFireStart()
    {
        if (this.currentActiveWeaponSlot > this.currentEquip.Length)
        {
            return;
        }

        // A kinematic player cannot start or continue firing. The End methods skip this check, so
        // releases still reach the item.
        if (this.playerMgr.currentPlayerState == PlayerManager.PlayerState.kinematic)
        {
            return;
        }

        this.currentEquip[this.currentActiveWeaponSlot - 1].SendMessage("PrimaryFireStart");
    }

    private void PrimaryFireContinue()
    {
        if (this.currentActiveWeaponSlot > this.currentEquip.Length)
        {
            return;
        }

        if (this.playerMgr.currentPlayerState == PlayerManager.PlayerState.kinematic)
        {
            return;
        }

        this.currentEquip[this.currentActiveWeaponSlot - 1].SendMessage("PrimaryFireContinue");
    }

    private void PrimaryFireEnd()
    {
        if (this.currentActiveWeaponSlot > this.currentEquip.Length)
        {
            return;
        }

        this.currentEquip[this.currentActiveWeaponSlot - 1].SendMessage("PrimaryFireEnd");
    }

    private void SecondaryFireStart()
    {
        if (this.currentActiveWeaponSlot > this.currentEquip.Length)
        {
            return;
        }

        if (this.playerMgr.currentPlayerState == PlayerManager.PlayerState.kinematic)
        {
            return;
        }

        this.currentEquip[this.currentActiveWeaponSlot - 1].SendMessage("SecondaryFireStart");
    }

    private void SecondaryFireContinue()
    {
        if (this.currentActiveWeaponSlot > this.currentEquip.Length)
        {
            return;
        }

        if (this.playerMgr.currentPlayerState == PlayerManager.PlayerState.kinematic)
        {
            return;
        }

        this.currentEquip[this.currentActiveWeaponSlot - 1].SendMessage("SecondaryFireContinue");
    }

    private void SecondaryFireEnd()
    {
        if (this.currentActiveWeaponSlot > this.currentEquip.Length)
        {
            return;
        }

        this.currentEquip[this.currentActiveWeaponSlot - 1].SendMessage("SecondaryFireEnd");
    }

    public void SelectLastWeapon()
    {
        this.SelectWeapon(this.lastWeapon, false);
    }

    public void SelectWeapon(int newWeapon, bool immediately)
    {
        // -1 comes from lastWeapon before any switch and is ignored, as is any request when
        // nothing is equipped.
        if (this.currentEquip.Length == 0 || newWeapon == -1)
        {
            return;
        }
        if (!immediately)
        {
            bool? isServer = UDPManager.isServer;
            // The challenge item restriction applies only to player-driven switches while isServer
            // has no value. Immediate selections, such as holstering or resets, bypass it.
            if (!isServer.HasValue && this.playerMgr.combatMgr.challengeMgr != null && this.playerMgr.combatMgr.challengeMgr.currentChallenge.itemRestricted && this.playerMgr.combatMgr.challengeMgr.currentChallenge.startingItem != newWeapon)
            {
                this.hudMgr.AddAlert("Can't switch weapon/equipment in this challenge");
                return;
            }
        }
        // Outside the editor, slot 5 needs a child named Flag under the renderer transform;
        // without one the request is dropped.
        if (newWeapon == 5 && this.playerMgr.smoother.rendererT.FindChild("Flag") == null && !Application.isEditor)
        {
            return;
        }
        int oldWeapon = this.currentActiveWeaponSlot;
        // When the owner reselects the current slot, the item gets Reselect instead of a switch.
        // Non-owners always go through the full switch.
        if (!(this.currentActiveWeaponSlot != newWeapon || !this.playerMgr.isMine))
        {
            if (this.currentActiveWeaponSlot <= this.currentEquip.Length)
            {
                this.currentEquip[this.currentActiveWeaponSlot - 1].SendMessage("Reselect");
            }
            return;
        }

        // Stored before the change so CheckForFlag and SelectLastWeapon can return to it.
        this.lastWeapon = this.currentActiveWeaponSlot;
        this.isSwitching = true;
        this.currentActiveWeaponSlot = newWeapon;

        if (this.playerMgr.isMine)
        {
            this.BroadcastWeaponSelectStatus(newWeapon);
            // The HUD index is zero-based, so slot 3 highlights block 2.
            this.hudMgr.SelectEquippable(newWeapon - 1);
        }
        if (immediately)
        {
            // Every item and the flag are put away at once. Then the new slot's item is taken out,
            // except slot 6, which leaves everything put away.
            for (int i = 0; i < this.currentEquip.Length; i++)
            {
                this.currentEquip[i].SendMessage("PutAwayImmediately");
            }

            this.equippedFlag.SendMessage("PutAwayImmediately");

            if (this.currentActiveWeaponSlot != 6)
            {
                if (this.currentActiveWeaponSlot != 5)
                {
                    this.currentEquip[this.currentActiveWeaponSlot - 1].SendMessage("TakeOut");
                }
                else
                {
                    this.equippedFlag.SendMessage("TakeOut");
                }
            }

            this.isSwitching = false;
            return;

        }

        // The 9001 placeholder and slot 6 reach SelectWeapon only with immediately true, so only
        // real slots 1 to 5 are indexed here.
        if (oldWeapon != 5)
        {
            this.currentEquip[oldWeapon - 1].SendMessage("PutAway");
        }
        else
        {
            this.equippedFlag.SendMessage("PutAway");
        }

        base.StartCoroutine(this.WaitForPutAway());
    }

    public void HolsterWeapons()
    {
        // Saves the current slot and ends both fire modes on it. Setting 9001 makes sure
        // SelectWeapon's same-slot test cannot match before the immediate switch to slot 6.
        this.previousWeapon = this.currentActiveWeaponSlot;
        this.PrimaryFireEnd();
        this.SecondaryFireEnd();
        this.currentActiveWeaponSlot = 9001;
        this.SelectWeapon(6, true);
    }

    public void ResetWeapons()
    {
        this.HolsterWeapons();
        for (int i = 0; i < 4; i++)
        {
            this.currentEquip[i].SendMessage("Reset");
        }
        // The flag, holster or placeholder slot falls back to 1; for example, a previous slot of 5
        // restores slot 1.
        if (this.previousWeapon > 4 || this.previousWeapon < 1)
        {
            this.previousWeapon = 1;
        }
        this.currentActiveWeaponSlot = 9001;
        this.SelectWeapon(this.previousWeapon, true);

        bool? isServer = UDPManager.isServer;
        if (isServer.GetValueOrDefault() == true && isServer.HasValue)
        {
            // The server repeats the reset on clients through an RPC on the player's syncer id.
            NetworkTrafficManager.QueueRPCUpdateForClients(this.playerMgr.netSyncer.id, "ResetWeapons");
        }
    }

    public void ReinitializeWeapons()
    {
        for (int i = 0; i < 4; i++)
        {
            this.currentEquip[i].SendMessage("Reinitialize");
        }
        // The placeholder forces a full immediate switch to slot 1, even if slot 1 was already
        // active.
        this.currentActiveWeaponSlot = 9001;
        this.SelectWeapon(1, true);

        bool? isServer = UDPManager.isServer;
        if (isServer.GetValueOrDefault() == true && isServer.HasValue)
        {
            NetworkTrafficManager.QueueRPCUpdateForClients(this.playerMgr.netSyncer.id, "ReinitializeWeapons");
        }
    }

    private IEnumerator WaitForPutAway()
    {
        this.isPuttingAway = true;
        while (this.isPuttingAway)
        {
            // Checks once per frame until isPuttingAway is cleared; the new slot is then taken out
            // and isSwitching released.
            yield return null;
        }

        if (this.currentActiveWeaponSlot != 5)
        {
            this.currentEquip[this.currentActiveWeaponSlot - 1].SendMessage("TakeOut");
        }
        else
        {
            this.equippedFlag.SendMessage("TakeOut");
        }

        this.isSwitching = false;
        yield break;
    }

    private void BroadcastWeaponSelectStatus(int newWeapon)
    {
        // BitConverter gives four bytes in machine byte order; for example, slot 3 becomes 03 00
        // 00 00 on little-endian hardware.
        byte[] selectionBytes = BitConverter.GetBytes(newWeapon);
       
        NetSyncer parentNetSyncer = this.gameObject.transform.root.gameObject.GetComponent<NetSyncer>();
        // A root syncer id of -1 sends nothing.
        if (parentNetSyncer.id == -1)
        {
            return;
        }
        NetworkTrafficManager.QueueLocalRPCUpdate(parentNetSyncer.id, "SetSelection", selectionBytes);
    }

    public void EnableRenderers(GameObject target)
    {
        // GetComponentsInChildren without includeInactive skips inactive objects, so only
        // components on active children change.
        Renderer[] renderers = target.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = true;
        }
        AudioSource[] audioSources = target.GetComponentsInChildren<AudioSource>();
        for (int j = 0; j < audioSources.Length; j++)
        {
            audioSources[j].enabled = true;
        }
    }

    public void DisableRenderers(GameObject target)
    {
        Renderer[] renderers = target.GetComponentsInChildren<Renderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = false;
        }
        AudioSource[] audioSources = target.GetComponentsInChildren<AudioSource>();
        for (int j = 0; j < audioSources.Length; j++)
        {
            audioSources[j].enabled = false;
        }
    }
}
