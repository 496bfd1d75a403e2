// Stand-in for UnityEngine's Animator, Animation, AnimationClip and AnimationState (plain: parameters and play state held, nothing animated).
using System.Collections.Generic;

namespace UnityEngine
{
	public class RuntimeAnimatorController : Object
	{
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public RuntimeAnimatorController runtimeAnimatorController;
		public float speed = 1f;
		public bool applyRootMotion;
		public string currentState = "";

		/// <summary>
		/// Only SetFloat writes parameters here, as the stub has no SetBool, so this always returns
		/// false.
		/// </summary>
		public bool GetBool(string name) { object o; return parameters.TryGetValue(name, out o) && o is bool && (bool)o; }
		public void SetFloat(string name, float value) { parameters[name] = value; }
		public float GetFloat(string name) { object o; return parameters.TryGetValue(name, out o) && o is float ? (float)o : 0f; }
		public void Play(string stateName) { currentState = stateName; }
		public void Play(string stateName, int layer) { currentState = stateName; }
		public void CrossFade(string stateName, float transitionDuration) { currentState = stateName; }
		public void Rebind() { parameters.Clear(); }
	}

	public sealed class AnimationClip : Object
	{
		public float length = 1f;
		public float frameRate = 60f;
		public bool legacy;
		public WrapMode wrapMode = WrapMode.Default;
	}

	public sealed class AnimationState
	{
		public AnimationClip clip;
		public string name = "";
		public bool enabled;
		public float time;
		public float speed = 1f;
		public float weight;
		public float normalizedTime;
		public float length { get { return clip != null ? clip.length : 0f; } }
		public WrapMode wrapMode = WrapMode.Default;
	}

	public sealed class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode = WrapMode.Default;
		[System.NonSerialized] string playing;

		public AnimationState this[string name]
		{
			get { AnimationState s; states.TryGetValue(name, out s); return s; }
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			AnimationState s = new AnimationState();
			s.clip = clip;
			s.name = newName;
			states[newName] = s;
		}

		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(string animation)
		{
			AnimationState s = this[animation];
			if (s == null && clip != null && clip.name == animation) { AddClip(clip, animation); s = this[animation]; }
			if (s == null) return false;
			s.enabled = true;
			s.time = 0f;
			playing = animation;
			return true;
		}

		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void Stop() { playing = null; foreach (AnimationState s in states.Values) s.enabled = false; }
		/// <summary>
		/// Stays true after Play until Stop is called, unlike Unity, where it turns false once a
		/// non-looping clip reaches its end.
		/// </summary>
		public bool isPlaying { get { return playing != null; } }
	}
}
