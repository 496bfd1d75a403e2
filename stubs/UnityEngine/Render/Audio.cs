// Stand-in for UnityEngine's AudioSource, AudioClip, AudioListener and AudioReverbZone (plain: nothing is heard; play state follows the clip length).
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }

	public sealed class AudioClip : Object
	{
		// Clips are not loaded here: a clip lasts one second unless the scene builder says otherwise.
		float m_Length = 1f;

		public AudioClip() { }
		public AudioClip(string name, float length) { this.name = name; m_Length = length; }

		public float length { get { return m_Length; } }
		public int frequency { get { return 44100; } }
		public int channels { get { return 2; } }
		public int samples { get { return (int)(m_Length * 44100); } }
	}

	public class AudioSource : Behaviour
	{
		// Play state is not copied by Instantiate.
		[System.NonSerialized] bool playing, paused;
		[System.NonSerialized] float playStart, pausedAt, oneShotEnd = -1f;

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool mute;
		public bool playOnAwake = true;
		public bool ignoreListenerVolume;
		public bool ignoreListenerPause;
		public bool bypassEffects;
		public float spatialBlend;
		public float panStereo;
		public float dopplerLevel = 1f;
		public float spread;
		public int priority = 128;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;

		float ClipSeconds { get { return clip == null ? 0f : clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)); } }

		// Playing while Play's clip lasts (or forever when looping), or while a one-shot lasts.
		public bool isPlaying
		{
			get
			{
				if (paused) return false;
				if (playing && clip != null && (loop || Time.time - playStart < ClipSeconds)) return true;
				return Time.time < oneShotEnd;
			}
		}

		public float time
		{
			get
			{
				if (!playing || clip == null || clip.length <= 0f) return 0f;
				float t = ((paused ? pausedAt : Time.time) - playStart) * Mathf.Abs(pitch);
				return loop ? t % clip.length : Mathf.Min(t, clip.length);
			}
			set { playStart = Time.time - value / Mathf.Max(0.01f, Mathf.Abs(pitch)); }
		}

		public void Play()
		{
			playing = clip != null;
			paused = false;
			playStart = Time.time;
		}

		/// <summary>
		/// The delay is ignored and play starts at once, unlike Unity, where this overload starts
		/// after that many samples.
		/// </summary>
		public void Play(ulong delay) { Play(); }

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null) return;
			oneShotEnd = Mathf.Max(oneShotEnd, Time.time + clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch)));
		}

		public void Stop()
		{
			playing = false;
			paused = false;
			oneShotEnd = -1f;
		}

		public void Pause()
		{
			if (!paused) { paused = true; pausedAt = Time.time; }
		}

		/// <summary>
		/// Does nothing, unlike Unity, which makes a temporary object with an AudioSource at the
		/// position and removes it when the clip ends.
		/// </summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
		public static bool pause;
	}

	public class AudioReverbZone : Behaviour
	{
		public float minDistance = 10f;
		public float maxDistance = 15f;
	}
}
