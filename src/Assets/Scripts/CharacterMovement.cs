/*
 * Drives a Rigidbody2D character. SetWalkDirection sets horizontal velocity and the looping walk
 * sound, and Jump sets vertical velocity. Ground is detected in FixedUpdate with a downward box
 * cast from the feet. Two timers counted down in Update make jumps forgiving: an early press made
 * in the air is buffered and fires on landing, and a press made shortly after walking off a ledge
 * still jumps.
 */
using UnityEngine;

public class CharacterMovement : MonoBehaviour
{
	[SerializeField] private bool m_faceWalkingDirection;

	[SerializeField] private AudioCue m_soundJump;
	[SerializeField] private AudioCue m_soundLand;
	[SerializeField] private AudioCue m_soundWalk;
	
	[SerializeField] private Transform m_feetTransform;

	[SerializeField] private float m_speed = 20;
	[SerializeField] private float m_jumpForce = 50;

	[SerializeField] private float m_groundDetectDistance = 10;
	[SerializeField] private Vector2 m_groundBoxDetectSize = new Vector2(10, 10);
	[SerializeField] private float m_earlyJumpToleranceTime = 0.1f;
	[SerializeField] private float m_lateJumpToleranceTime = 0.1f;
	
	private Rigidbody2D m_rigidBody;
	private bool m_grounded = true;

	private float m_earlyJumpTimer;
	private float m_lateJumpTimer;
	private AudioSource m_soundWalkSource;
	private bool m_walking;
	private bool m_crouching;

	public void SetWalkSpeed(float speed)
	{
		m_speed = speed;
	}
	public void SetCrouching(bool crouching)
	{
		m_crouching = crouching;
	}

	public bool GetWalking()
	{
		return m_walking;
	}

	public bool GetGrounded()
	{
		return m_grounded;
	}

	public bool GetShouldAnimateLegs()
	{
		return m_walking && m_grounded;
	}

	/// <summary>
	/// Only x is used for velocity. Crouching on the ground cancels movement.
	/// </summary>
	public void SetWalkDirection(Vector3 walkDirection)
	{
		if (m_grounded && m_crouching)
		{
			walkDirection = Vector3.zero;
		}
		
		m_rigidBody.velocity = new Vector2(walkDirection.x * m_speed, m_rigidBody.velocity.y);
		bool walkSound = false;

		m_walking = walkDirection != Vector3.zero;
		if (m_walking)
		{
			if (m_faceWalkingDirection)
			{
				// walkDirection.x is used directly as the x scale, so -1 mirrors the character.
				transform.localScale = new Vector3(walkDirection.x, 1, 1);
			}

			walkSound = m_grounded;
		}


		if (walkSound)
		{
			// The walk sound is started only when no walk source is still playing, so it is not
			// layered every frame.
			if (m_soundWalkSource == null || !m_soundWalkSource.isPlaying)
			{
				m_soundWalkSource = SystemAudio.Play(m_soundWalk);
			}
		}
		else
		{
			StopWalkSound();
		}
	}

	public void Jump()
	{
		if (m_crouching)
		{
			return;
		}
		
		// m_lateJumpTimer lets a jump count shortly after leaving the ground; otherwise the press
		// is stored in m_earlyJumpTimer.
		if (m_grounded || m_lateJumpTimer > 0.0f)
		{
			SystemAudio.Play(m_soundJump);
			m_rigidBody.velocity = new Vector2(m_rigidBody.velocity.x, m_jumpForce);
			m_grounded = false;
		}
		else
		{
			m_earlyJumpTimer = m_earlyJumpToleranceTime;
		}
	}

	public bool IsGrounded()
	{
		return m_grounded;
	}

	private void StopWalkSound()
	{
		if (m_soundWalkSource != null && m_soundWalkSource.isPlaying)
		{
			SystemAudio.Stop(m_soundWalkSource, 0.1f);
			m_soundWalkSource = null;
		}
	}

	private void OnDisable()
	{
		StopWalkSound();
	}

	private void OnDestroy()
	{
		StopWalkSound();
	}

	private void Awake()
	{
		m_rigidBody = GetComponent<Rigidbody2D>();
	}

	private void Update()
	{
		if (m_earlyJumpTimer > 0.0f)
		{
			m_earlyJumpTimer -= Time.deltaTime;
		}

		if (m_lateJumpTimer > 0.0f)
		{
			m_lateJumpTimer -= Time.deltaTime;
		}
	}

	private void FixedUpdate()
	{
		RaycastHit2D hit = Physics2D.BoxCast(m_feetTransform.position, m_groundBoxDetectSize, 0, Vector3.down, m_groundDetectDistance, LayerMask.GetMask("Ground"));
		if (hit.collider != null)
		{
			// Landing counts only when moving down or still, so rising through a ledge does not
			// ground the character. A buffered jump replaces the landing sound.
			if (m_rigidBody.velocity.y <= 0 && !m_grounded)
			{
				m_grounded = true;
				if (m_earlyJumpTimer > 0.0f)
				{
					m_earlyJumpTimer = 0.0f;
					Jump();
				}
				else
				{
					SystemAudio.Play(m_soundLand);
				}
			}
		}
		else if (m_rigidBody.velocity.y < 0 && m_grounded)
		{
			m_lateJumpTimer = m_lateJumpToleranceTime;
			m_grounded = false;
		}
	}
}
