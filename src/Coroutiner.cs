/*
 * Runs a coroutine without an existing MonoBehaviour by creating a temporary GameObject to host
 * it.
 */
using UnityEngine;
using System.Collections;

public class Coroutiner
{
	static public Coroutine StartCoroutine(IEnumerator iterationResult)
	{
		GameObject go = new GameObject("Coroutiner");
		CoroutinerInstance behaviour = go.AddComponent(typeof(CoroutinerInstance)) as CoroutinerInstance;
		return behaviour.ProcessWork(iterationResult);
	}
}

public class CoroutinerInstance : MonoBehaviour
{
	public Coroutine ProcessWork(IEnumerator iterationResult)
	{
		return StartCoroutine(DestroyWhenComplete(iterationResult));
	}
	
	public IEnumerator DestroyWhenComplete(IEnumerator iterationResult)
	{
		// Waiting on the nested coroutine first means the host is destroyed only after the work
		// ends.
		yield return StartCoroutine(iterationResult);
		Destroy(this.gameObject);
	}
}
