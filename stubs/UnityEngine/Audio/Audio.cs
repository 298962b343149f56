// Stands in for UnityEngine's audio: AudioClip, AudioSource, AudioListener (silent).
using System;

namespace UnityEngine
{
	public class AudioClip : Object
	{
	}

	public class AudioSource : Behaviour
	{
		[SerializeField] internal AudioClip m_Clip;
		[SerializeField] internal bool m_Loop;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }

		/// <summary>
		/// Empty here, so no sound plays, unlike Unity's AudioSource.
		/// </summary>
		public void Play() { }
		public void Stop() { }
		public void PlayOneShot(AudioClip clip) { }

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}
}
