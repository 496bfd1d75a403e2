/*
 * Holds a public reference to a Thunder component for other code or the Inspector to set.
 */
using UnityEngine;

public class ThunderSphere : MonoBehaviour
{
    public Thunder thunderMgr;
}
