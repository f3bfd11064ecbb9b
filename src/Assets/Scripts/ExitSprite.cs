/*
 * Shows the exit open once every CarryTarget in the scene reports filled; with no targets it is
 * open. The door sound plays on the transition to open.
 */
using UnityEngine;

public class ExitSprite : MonoBehaviour
{
	[SerializeField] private Sprite m_closedSprite;
	[SerializeField] private Sprite m_openSprite;
	[SerializeField] private AudioCue m_doorsound;
	
	private SpriteRenderer m_spriteRenderer;

	private bool m_wasOpen;
	
	public bool IsOpen()
	{
		CarryTarget[] carryTargets = FindObjectsOfType<CarryTarget>();
		foreach (CarryTarget target in carryTargets)
		{
			if (!target.IsFilled())
			{
				return false;
			}
		}

		return true;
	}
	
	private void Awake()
	{
		m_spriteRenderer = GetComponent<SpriteRenderer>();
	}

	private void Start()
	{
		// Seeded from the current targets, so a level that starts open plays no sound.
		m_wasOpen = true;
		
		CarryTarget[] carryTargets = FindObjectsOfType<CarryTarget>();
		foreach (CarryTarget target in carryTargets)
		{
			if (!target.IsFilled())
			{
				m_wasOpen = false;
			}
		}
	}

	private void Update()
	{
		bool open = true;
		CarryTarget[] carryTargets = FindObjectsOfType<CarryTarget>();
		foreach (CarryTarget target in carryTargets)
		{
			if (!target.IsFilled())
			{
				open = false;
			}
		}

		if (open)
		{
			m_spriteRenderer.sprite = m_openSprite;
		}
		else
		{
			m_spriteRenderer.sprite = m_closedSprite;
		}

		// m_wasOpen is never set back to false, so the door sound plays at most once.
		if (open && !m_wasOpen)
		{
			SystemAudio.Play(m_doorsound);
			m_wasOpen = true;
		}
	}
}
