using UnityEngine;

// A sound asset: the clip it plays through SystemAudio.
public class AudioCue : ScriptableObject
{
	[SerializeField] private AudioClip m_clip;

	public AudioClip GetClip()
	{
		return m_clip;
	}

	public void Play()
	{
		SystemAudio.Play(this);
	}
}
