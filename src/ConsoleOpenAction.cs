/*
 * Activate shows the console by activating the assigned ConsoleGui GameObject.
 */
using UnityEngine;

public class ConsoleOpenAction : ConsoleAction
{
    public GameObject ConsoleGui;

    public override void Activate()
    {
            ConsoleGui.gameObject.SetActive(true);
    }
}
