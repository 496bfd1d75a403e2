/*
 * Shows and animates directional thruster renderers for a player from a set of direction flags,
 * but only while the player is in the ZeroGrav state. SetThrusters applies a new flag set by
 * turning each of the six renderer groups on or off. For the local player it then queues a network
 * RPC; for a remote copy it sets the volume of the looping sound instead. Update first syncs an
 * active flag to the player state, hiding every group on leaving ZeroGrav, then scales the
 * renderers of each flagged group in a shared pulse. lastStatus is the state that both
 * SetThrusters and the pulse read.
 */
using UnityEngine;
using System;

public class ThrustManager : MonoBehaviour
{
    public PlayerManager playerMgr;

    public Renderer[] forwardThrusters;
    public Renderer[] backwardThrusters;
    public Renderer[] leftThrusters;
    public Renderer[] rightThrusters;
    public Renderer[] upwardThrusters;
    public Renderer[] downwardThrusters;

    /// <summary>
    /// Mirrors whether the player was in ZeroGrav at the last Update; only a change in that state
    /// triggers DisableThrusters or EnableThrusters.
    /// </summary>
    bool isActive = false;

    /// <summary>
    /// Starts as None, so an initial SetThrusters(None) returns early without touching any
    /// renderer.
    /// </summary>
    ThrusterStatus lastStatus;
    public Vector2 pulseRange;
    public float pulseFrequency = 1;

    /// <summary>
    /// Each direction owns one bit so several can be combined, e.g. forward | upward is 0x11.
    /// </summary>
    [Flags]
    public enum ThrusterStatus
    {
        None = 0,
        forward = 0x01,
        backward = 0x02,
        left = 0x04,
        right = 0x08,
        upward = 0x10,
        downward = 0x20
    }

    void Start()
    {
        DisableThrusters();
    }

    void Update()
    {
        // DisableThrusters hides the renderers without changing lastStatus, so flagged groups keep
        // being scaled while hidden.
        if (isActive && playerMgr.currentPlayerState != PlayerManager.PlayerState.ZeroGrav)
        {
            DisableThrusters();
        }
        else if (!isActive && playerMgr.currentPlayerState == PlayerManager.PlayerState.ZeroGrav)
        {
            EnableThrusters();
        }

        CheckForThrusters();
    }

    public void SetThrusters(ThrusterStatus newStatus)
    {
        // Returns when the flags match lastStatus, so renderers hidden by DisableThrusters come
        // back only after a call with a different flag set.
        if (lastStatus == newStatus)
            return;
        else
        {
            // Each group is switched from its own bit; for 0x11 the forward and upward renderers
            // are enabled and the other four groups are disabled.
            if ((newStatus & ThrusterStatus.forward) == ThrusterStatus.forward)
            {
                TurnOnThrusters(forwardThrusters);
            }
            else
            {
                TurnOffThrusters(forwardThrusters);
            }

            if ((newStatus & ThrusterStatus.backward) == ThrusterStatus.backward)
            {
                TurnOnThrusters(backwardThrusters);
            }
            else
            {
                TurnOffThrusters(backwardThrusters);
            }

            if ((newStatus & ThrusterStatus.left) == ThrusterStatus.left)
            {
                TurnOnThrusters(leftThrusters);
            }
            else
            {
                TurnOffThrusters(leftThrusters);
            }

            if ((newStatus & ThrusterStatus.right) == ThrusterStatus.right)
            {
                TurnOnThrusters(rightThrusters);
            }
            else
            {
                TurnOffThrusters(rightThrusters);
            }

            if ((newStatus & ThrusterStatus.upward) == ThrusterStatus.upward)
            {
                TurnOnThrusters(upwardThrusters);
            }
            else
            {
                TurnOffThrusters(upwardThrusters);
            }

            if ((newStatus & ThrusterStatus.downward) == ThrusterStatus.downward)
            {
                TurnOnThrusters(downwardThrusters);
            }
            else
            {
                TurnOffThrusters(downwardThrusters);
            }

            // Only the owning player broadcasts; a remote copy just sets the loop audio volume to
            // 0 when no thruster is flagged and to 1 otherwise.
            if (playerMgr.isMine)
            {
                BroadcastThrustStatus(newStatus);
            }
            else
            {
                if (newStatus == ThrusterStatus.None)
                {
                    playerMgr.loopAudioSrc.volume = 0;
                }
                else
                {
                    playerMgr.loopAudioSrc.volume = 1;
                }
            }

            lastStatus = newStatus;
        }
    }

    void BroadcastThrustStatus(ThrusterStatus statusToBroadcast)
    {
        // The flag value is sent as the four bytes of an int, in the machine's byte order, as the
        // RPC parameter.
        byte[] targetData = BitConverter.GetBytes((int)statusToBroadcast);
        // The NetSyncer on the root object supplies the id under which the RPC is queued.
        NetSyncer netsync = transform.root.gameObject.GetComponent<NetSyncer>();
        NetworkTrafficManager.QueueLocalRPCUpdate(netsync.id, "OnThrusterStatusUpdate", targetData);
    }

    void DisableThrusters()
    {
        isActive = false;
        TurnOffThrusters(forwardThrusters);
        TurnOffThrusters(backwardThrusters);
        TurnOffThrusters(leftThrusters);
        TurnOffThrusters(rightThrusters);
        TurnOffThrusters(upwardThrusters);
        TurnOffThrusters(downwardThrusters);
    }

    /// <summary>
    /// Only sets the flag; the renderers stay hidden until SetThrusters enables them.
    /// </summary>
    void EnableThrusters()
    {
        isActive = true;
    }

    public void SetThrustersOff()
    {
        SetThrusters(ThrustManager.ThrusterStatus.None);
    }

    void CheckForThrusters()
    {
        if ((lastStatus & ThrusterStatus.forward) == ThrusterStatus.forward)
        {
            Pulsate(forwardThrusters);
        }

        if ((lastStatus & ThrusterStatus.backward) == ThrusterStatus.backward)
        {
            Pulsate(backwardThrusters);
        }

        if ((lastStatus & ThrusterStatus.left) == ThrusterStatus.left)
        {
            Pulsate(leftThrusters);
        }

        if ((lastStatus & ThrusterStatus.right) == ThrusterStatus.right)
        {
            Pulsate(rightThrusters);
        }

        if ((lastStatus & ThrusterStatus.upward) == ThrusterStatus.upward)
        {
            Pulsate(upwardThrusters);
        }

        if ((lastStatus & ThrusterStatus.downward) == ThrusterStatus.downward)
        {
            Pulsate(downwardThrusters);
        }
    }

    /// <summary>
    /// Maps the cosine from -1..1 to 0..1 and lerps between pulseRange.x and pulseRange.y. With
    /// pulseFrequency 1, fade is 1 at time 0, giving scale pulseRange.y, and 0 at time π, giving
    /// pulseRange.x; a full cycle takes 2π/pulseFrequency seconds. The phase comes from Time.time,
    /// so every group pulses together.
    /// </summary>
    void Pulsate(Renderer[] targets)
    {
        float fade = Mathf.Cos(Time.time * pulseFrequency);
        fade = (fade * 0.5f) + 0.5f;
        float scale = Mathf.Lerp(pulseRange.x, pulseRange.y, fade);
        Vector3 scaleVec = (scale * Vector3.one);
        for (int i = 0; i < targets.Length; i++)
        {
            targets[i].transform.localScale = scaleVec;
        }
    }

    void TurnOffThrusters(Renderer[] renderers)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = false;
        }
    }

    void TurnOnThrusters(Renderer[] renderers)
    {
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = true;
        }
    }
}
