/*
 * Lets static code run coroutines on one scene instance, set in Awake, and get a callback when
 * they end.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class StaticCoroutine : MonoBehaviour
{
    public static StaticCoroutine instance;

    void Awake()
    {
        instance = this;
    }

    public static void DoCoroutine(IEnumerator coroutine, Action onComplete = null)
    {
        instance.StartCoroutine(instance.Perform(coroutine, onComplete));
    }

    IEnumerator Perform(IEnumerator coroutine, Action onComplete = null)
    {
        // A null callback becomes an empty delegate, so it can be invoked unconditionally.
        onComplete = onComplete ?? delegate { };

        yield return StartCoroutine(coroutine);
        onComplete();
    }
}
