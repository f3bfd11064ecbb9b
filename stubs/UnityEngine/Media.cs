// Stand-in for the Unity engine (not Unity's code): blank placeholder art and sound; a played sound is a line on the console.
using System;

namespace UnityEngine
{
	public class Sprite : Object
	{
		public Bounds bounds;
	}

	public class SpriteRenderer : Component
	{
		public Sprite sprite;

		public Bounds bounds => new Bounds(transform.position, sprite.bounds.size);
	}

	public class Animator : Behaviour
	{
		private string m_state;

		public void Play(string stateName)
		{
			m_state = stateName;
		}

		public string GetState()
		{
			return m_state;
		}
	}

	public class AudioClip : Object
	{
		public float length;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		private bool m_playing;
		private float m_startTime;

		public bool isPlaying => m_playing && Time.time - m_startTime < clip.length;

		public void Play()
		{
			m_playing = true;
			m_startTime = Time.time;
			Console.WriteLine("sound: " + clip.name);
		}

		public void Stop()
		{
			m_playing = false;
		}
	}
}
