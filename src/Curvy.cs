/*
 * Exposes one inspector-set AnimationCurve for other code to read; the component runs no logic
 * itself.
 */
using UnityEngine;

public class Curvy : MonoBehaviour
{
    public AnimationCurve modeSwitchCurve;

    private void Start()
    {
    }

    private void Update()
    {
    }
}
