/*
 * Component with an empty Start and no other behaviour.
 */
using UnityEngine;

public class EditorHelper : MonoBehaviour 
{
	void Start () 
	{
	}
}
