/*
 * Activate hides the console by deactivating the assigned ConsoleGui GameObject.
 */
using UnityEngine;

public class ConsoleCloseAction : ConsoleAction
{
    public GameObject ConsoleGui;

    public override void Activate()
    {
        ConsoleGui.gameObject.SetActive(false);
    }
}
