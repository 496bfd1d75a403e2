using UnityEngine;

/// <summary>
/// Marks a place where players of a team come back in; PlayerManager holds one array of them per
/// team. Its transform is all it carries.
/// </summary>
public class RespawnLocation : MonoBehaviour
{
}
