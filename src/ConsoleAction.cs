/*
 * Base MonoBehaviour for console actions; subclasses define what Activate does.
 */
using UnityEngine;

public abstract class ConsoleAction : MonoBehaviour
{
    public abstract void Activate();
}
