/*
 * Makes an object ride on the body: touching a block's trigger calls StartCarrying. OnPickup then
 * removes the Rigidbody2D and disables the trigger so the item follows its parent block. OnDrop
 * unparents it and adds a new Rigidbody2D that can only fall, with X and rotation frozen.
 */
using UnityEngine;

public class Carryable : MonoBehaviour
{
	[SerializeField] private string m_typeId;
	[SerializeField] private Collider2D m_triggerCollision;

	[SerializeField] private AudioCue m_soundPickUp;
	[SerializeField] private AudioCue m_soundDrop;

	private Animator m_animator;
	private Rigidbody2D m_rigidBody;
	private bool m_carrying;

	private bool m_everPickedUp;
	private float m_blockPickupTimer;

	public string GetTypeId()
	{
		return m_typeId;
	}

	public Vector2 GetSize()
	{
		// World-space size of the child sprite, used to stack the item on top of a block.
		return GetComponentInChildren<SpriteRenderer>().bounds.size;
	}

	public bool IsCarrying()
	{
		return m_carrying;
	}

	public void OnDrop()
	{
		transform.SetParent(null);
		m_carrying = false;
		m_triggerCollision.enabled = true;
		
		m_rigidBody = gameObject.AddComponent<Rigidbody2D>();
		m_rigidBody.constraints |= RigidbodyConstraints2D.FreezePositionX | RigidbodyConstraints2D.FreezeRotation;
	}

	public void OnPickup()
	{
		// The pickup sound plays only the first time the item is picked up.
		if (!m_carrying && !m_everPickedUp)
		{
			SystemAudio.Play(m_soundPickUp);
		}

		if (m_animator)
		{
			m_animator.Play("Pickup");
		}
		
		m_everPickedUp = true;
		m_carrying = true;
		Destroy(m_rigidBody);
		m_triggerCollision.enabled = false;
	}

	public AudioCue GetDropSound()
	{
		return m_soundDrop;
	}

	private void Awake()
	{
		m_animator = GetComponent<Animator>();
		m_rigidBody = GetComponent<Rigidbody2D>();
	}

	private void Update()
	{
		if (m_blockPickupTimer > 0.0f)
		{
			m_blockPickupTimer -= Time.deltaTime;
		}
	}

	private void OnTriggerEnter2D(Collider2D collider)
	{
		// Pickup happens only while not carried and while the block timer is zero or below; blocks
		// that already carry something are skipped.
		if (!m_carrying && m_blockPickupTimer <= 0.0f)
		{
			BodyBlock block = collider.gameObject.GetComponent<BodyBlock>();
			if (block && !block.IsCarrying())
			{
				block.StartCarrying(this);
			}
		}
	}
}
