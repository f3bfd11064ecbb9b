/*
 * All cues share one host object, made on first use. Play reuses a source whose clip has finished,
 * or adds a new one, and cancels any fade on it. Stop only records a fade rate, which Update
 * applies each frame until the volume reaches zero and the source is stopped.
 */
using System.Collections.Generic;
using UnityEngine;

// Plays cues on sources of its own, reusing those that are not playing, and fades sources out when stopped.
public class SystemAudio : MonoBehaviour
{
	private static SystemAudio s_instance;

	private readonly List<AudioSource> m_sources = new List<AudioSource>();
	private readonly Dictionary<AudioSource, float> m_fadeSpeeds = new Dictionary<AudioSource, float>();

	public static AudioSource Play(AudioCue cue)
	{
		SystemAudio audio = GetInstance();
		AudioSource source = audio.m_sources.Find(candidate => !candidate.isPlaying);
		if (source == null)
		{
			source = audio.gameObject.AddComponent<AudioSource>();
			audio.m_sources.Add(source);
		}

		audio.m_fadeSpeeds.Remove(source);
		source.clip = cue.GetClip();
		source.volume = 1.0f;
		source.Play();
		return source;
	}

	public static void Stop(AudioSource source, float fadeTime)
	{
		// The rate is volume per second. Stopping at volume 1 over 0.5 s gives 2, which is 0.04
		// per 0.02 s frame, so the source is silent after 25 frames.
		GetInstance().m_fadeSpeeds[source] = source.volume / fadeTime;
	}

	private static SystemAudio GetInstance()
	{
		if (s_instance == null)
		{
			s_instance = new GameObject("SystemAudio").AddComponent<SystemAudio>();
		}

		return s_instance;
	}

	private void Update()
	{
		foreach (AudioSource source in new List<AudioSource>(m_fadeSpeeds.Keys))
		{
			source.volume = Mathf.Max(source.volume - m_fadeSpeeds[source] * Time.deltaTime, 0.0f);
			if (source.volume <= 0.0f)
			{
				source.Stop();
				m_fadeSpeeds.Remove(source);
			}
		}
	}
}
