/*
 * Collects exceptions in a locked queue and, when showErrors is set, replaces the scene with an
 * error screen. Update takes an exception, destroys the other scripts on this object, and wipes
 * other GameObjects through Clean. It then stores the exception for OnGUI to draw. With showErrors
 * off, dequeued exceptions are dropped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
public class ErrorHandler : MonoBehaviour 
{
	public bool showErrors = false;
	private Queue<Exception> exceptionQueue;
	private Exception currentEx = null;

	/// <summary>
	/// May be called off the main thread, so the queue is locked. Start must have run first, or the
	/// queue is null.
	/// </summary>
	public void Add(Exception ex)
	{
		lock (exceptionQueue)
		{
			exceptionQueue.Enqueue(ex);
		}
	}

	void Start () 
	{
		exceptionQueue = new Queue<Exception>();
	}
	void Update () 
	{
		Exception ex = null;
		// At most one exception is taken per frame, and the lock is held only for the dequeue.
		lock (exceptionQueue)
		{
			if (exceptionQueue.Count > 0)
			{
				ex = exceptionQueue.Dequeue();
			}
		}
		
		if (ex != null && showErrors)
		{
			MonoBehaviour[] scripts = gameObject.GetComponents<MonoBehaviour>();
			foreach (MonoBehaviour script in scripts)
			{
				try
				{
					if (!(script is ErrorHandler))
						Destroy (script);
				}
				catch{}
			}
			Clean();
			currentEx = ex;
		}
	}

	void Clean()
	{
		// GameObjects that hold a Camera survive; the main camera is then stripped down to
		// GUILayer, Camera and Transform.
		UnityEngine.Object[] objects = FindObjectsOfType(typeof(GameObject));		
		foreach (GameObject o in objects)
		{
			try
			{
				if (!gameObject.Equals(o) && !o.GetComponent(typeof(Camera)))
				{
					DestroyImmediate(o);
				}
			}
			catch{}
		}
		
		objects = Camera.main.GetComponents(typeof(Component));
		
		foreach (Component o in objects)
		{
			try
			{
				if (!(o is GUILayer) && !(o is Camera) && !(o is Transform))
				{
					DestroyImmediate(o);
				}
			}
			catch{}
		}
	}
	
	void OnGUI ()
	{
		if (currentEx != null)
		{
			GUI.skin.label.alignment = TextAnchor.MiddleCenter;
			GUI.contentColor = Color.red;
			GUI.backgroundColor = Color.green;
			GUI.color = Color.white;
			
			string error = currentEx.ToString();
			if (error.Length == 0)
			{
				error = currentEx.GetType().ToString();
			}
			
			// The box fills the central 80% of the screen: at 1920x1080 it starts at 192,108 and
			// is 1536x864.
			GUI.Box(new Rect((float)(0.1 * Screen.width), (float)(0.1 * Screen.height), 0.8f * Screen.width, 0.8f * Screen.height), error);
		}
	}
}
