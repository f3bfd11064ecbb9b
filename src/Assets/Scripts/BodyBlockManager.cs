/*
 * Reads the expand and contract buttons each frame and turns them into changes to a chain of
 * BodyBlocks that starts at m_rootBlock, staying between 1 and m_maxBlocks blocks. Expand
 * instantiates the prefab next to the selected block and links it both ways. Contract either
 * removes the selected leaf (multilimb) or, in single-limb mode, removes the block next to the
 * root and moves the whole character so the chain shrinks from the root end. Every change ends in
 * UpdateSprites, which walks the chain from the root and picks sprites and corners from each
 * block's place and link directions.
 */
using UnityEngine;

public class BodyBlockManager : MonoBehaviour
{
	[SerializeField] private bool m_multilimb;
	[SerializeField] private BodyBlock m_blockPrefab;
	[SerializeField] private BodyBlock m_rootBlock;

	[SerializeField] private Sprite m_spriteBody;
	[SerializeField] private Sprite m_spriteBodySmallL;
	[SerializeField] private Sprite m_spriteBodySmallR;
	[SerializeField] private Sprite m_spriteBodySmallU;
	[SerializeField] private Sprite m_spriteFeet;
	[SerializeField] private Sprite m_spriteHead;
	[SerializeField] private Sprite m_spriteHeadSmall;
	[SerializeField] private Sprite m_spriteNeck;
	[SerializeField] private Sprite m_spritePantsLR;
	[SerializeField] private Sprite m_spritePantsU;

	[SerializeField] private AudioCue m_soundExpand;
	[SerializeField] private AudioCue m_soundContract;
	[SerializeField] private AudioCue m_soundOverstretch;

	[SerializeField] private int m_maxBlocks = 4;
	/// <summary>
	/// Must match the actual chain length, because UpdateSprites picks its branch from this count.
	/// </summary>
	private int m_currBlocks = 1;

	/// <summary>
	/// Both arrays are indexed by the integer value of eBlockDirection, so their element order must
	/// follow the same direction order.
	/// </summary>
	public static readonly Vector2[] UNIT_DIRECTIONS = new Vector2[] {Vector2.up, -Vector2.up, -Vector2.right, Vector2.right};
	public static eBlockDirection[] DIRECTION_OPPOSITE = new eBlockDirection[]
	{
		eBlockDirection.Down, eBlockDirection.Up, eBlockDirection.Right, eBlockDirection.Left
	};
	public static readonly int GRID_WIDTH = 64;
	public static readonly int GRID_HEIGHT = 64;

	private BodyBlock m_selectedBlock;

	private eBlockDirection m_expandButtonDir = eBlockDirection.None;
	private bool m_playedOverstretch;
	private float m_contractButtonHeldTime;
	private float m_contractRepeatTimer;
	private float m_expandRepeatTimer;
	private float m_expandButtonHeldTime;
	[SerializeField] private float m_expandRepeatMinTime = 0.05f;
	[SerializeField] private float m_expandRepeatMaxTime = 0.1f;
	[SerializeField] private float m_expandLerpTime = 0.5f;

	private void Start()
	{
		SelectBlock(m_rootBlock);
		UpdateSprites();
	}

	/// <summary>
	/// The first frame of a hold (held time 0) expands at once. After that it repeats on an
	/// interval that shrinks from m_expandRepeatMaxTime to m_expandRepeatMinTime over
	/// m_expandLerpTime of holding. Example: held 0.25s with the defaults gives Lerp(0.1, 0.05,
	/// 0.5) = 0.075s. Mathf.Lerp clamps the fraction, so after 0.5s the interval stays at 0.05s.
	/// </summary>
	private void OnExpandButtonHeld(eBlockDirection direction)
	{
		// Changing direction mid-hold restarts the timing, so the new direction expands
		// immediately.
		if (m_expandButtonDir != direction)
		{
			m_expandButtonHeldTime = 0.0f;
			m_expandRepeatTimer = 0.0f;
		}
				
		float previousHeldTime = m_expandButtonHeldTime;
		m_expandButtonHeldTime += Time.deltaTime;
		m_expandRepeatTimer -= Time.deltaTime;
				
		if (previousHeldTime <= 0.0f || m_expandRepeatTimer <= 0.0f)
		{
			m_expandRepeatTimer = Mathf.Lerp(m_expandRepeatMaxTime, m_expandRepeatMinTime, m_expandButtonHeldTime / m_expandLerpTime);
					
			m_expandButtonDir = direction;
			Expand(direction);
		}
				
		// Set after Expand, so the overstretch sound can only play on the first attempt of a
		// press; it is cleared only when no expand button is held.
		m_playedOverstretch = true;
	}
	
	private void Update()
	{
		bool expanding = true;
		if (Input.GetButton("ExpandLeft"))
		{
			OnExpandButtonHeld(eBlockDirection.Left);
		}
		else if (Input.GetButton("ExpandRight"))
		{
			OnExpandButtonHeld(eBlockDirection.Right);
		}
		else if (Input.GetButton("ExpandUp"))
		{
			OnExpandButtonHeld(eBlockDirection.Up);
		}
		else if (Input.GetButton("ExpandDown"))
		{
			OnExpandButtonHeld(eBlockDirection.Down);
		}
		else
		{
			m_expandButtonDir = eBlockDirection.None;
			m_playedOverstretch = false;
			expanding = false;
		}
		
		// A fresh press contracts even while an expand button is held; holding contract repeats
		// only when no expand button is down. Repeat timing reuses the expand settings.
		if ((Input.GetButton("Contract") && !expanding) || Input.GetButtonDown("Contract"))
		{
			float previousHeldTime =  m_contractButtonHeldTime;
			m_contractButtonHeldTime += Time.deltaTime;
			m_contractRepeatTimer -= Time.deltaTime;
			
			if (previousHeldTime <= 0.0f ||  m_contractRepeatTimer <= 0.0f)
			{
				m_contractRepeatTimer = Mathf.Lerp(m_expandRepeatMaxTime, m_expandRepeatMinTime, m_contractButtonHeldTime / m_expandLerpTime);
	
				if (m_multilimb)
				{
					Contract(m_selectedBlock);
				}
				else
				{
					// Single-limb mode keeps the head in place: the root jumps into the second
					// block's position and the second block is deleted.
					BodyBlock secondBlock = m_rootBlock.GetFirstSibling();
					if (secondBlock != null)
					{
						eBlockDirection secondDir = m_rootBlock.GetFirstSiblingDirection();
						// Offset from the root to the second block, used to shift the whole
						// character by one block.
						Vector3 offset = UNIT_DIRECTIONS[(int) secondDir] * m_rootBlock.GetBlockSize(secondDir);
	
						if (m_rootBlock.IsCarrying())
						{
							m_rootBlock.DropCarrying();
						}
						
						if (secondBlock.IsCarrying())
						{
							Carryable secondCarryable = secondBlock.GetCarryable();
							secondBlock.DropCarrying();
							m_rootBlock.StartCarrying(secondCarryable);
						}
						
						// Moves the character object that holds the root, so every block under it
						// shifts by the offset too.
						transform.parent.position += offset;
	
						if (secondBlock != null)
						{
							m_rootBlock.ClearSiblings();
						}
						
						// More than one link means a third block exists, and it is relinked
						// directly to the root in the same direction the second block used.
						if (secondBlock.GetSiblingCount() > 1)
						{
							BodyBlock thirdBlock = secondBlock.m_siblings[(int) secondBlock.GetNextSibling()];
							m_rootBlock.SetNextSibling(secondBlock.GetNextSibling(), thirdBlock);
							thirdBlock.m_siblings[(int) DIRECTION_OPPOSITE[(int) secondBlock.GetNextSibling()]] = m_rootBlock;
							// Cancels the character shift so the third block stays in its world
							// position. It is reparented to the root before the second block is
							// destroyed, because destroying a GameObject also destroys its
							// children.
							thirdBlock.transform.position -= offset;
							thirdBlock.transform.SetParent(m_rootBlock.transform);
						}
						else
						{
							SelectBlock(m_rootBlock);
						}
	
						m_soundContract.Play();
	
						m_currBlocks = Mathf.Max(m_currBlocks - 1, 1);
						secondBlock.Remove();
	
						UpdateSprites();
					}
				}
			}
		}
		else
		{
			m_contractButtonHeldTime = 0.0f;
		}
	}

	public int GetCurrentBlocks()
	{
		return m_currBlocks;
	}

	public int GetMaxBlocks()
	{
		return m_maxBlocks;
	}

	public void IncreaseMaxBlocks()
	{
		m_maxBlocks += 1;
	}

	/// <summary>
	/// Walks the chain from the root along next links. Each block is tested with a box one block
	/// height above it against the Ground layer. Distance 0 makes each cast an overlap test at that
	/// spot, and the box is 90% of a block so a box that only touches the edge of a neighbouring
	/// tile is not reported as a hit.
	/// </summary>
	public bool GetHasStandingRoom()
	{
		int mask = LayerMask.GetMask(new []{"Ground"});
		Vector2 boxSize = m_blockPrefab.m_size * 0.9f;
		Vector2 offset = new Vector2(0, m_blockPrefab.m_size.y);
		
		BodyBlock currBlock = m_rootBlock;

		while (currBlock != null)
		{
			RaycastHit2D hit = Physics2D.BoxCast(currBlock.transform.position + (Vector3) offset, boxSize, 0, Vector2.one, 0, mask);
			if (hit)
			{
				return false;
			}
			
			if (currBlock.GetNextSibling() == eBlockDirection.None)
			{
				break;
			}
					
			currBlock = currBlock.GetSibling(currBlock.GetNextSibling());
		}
		
		
		return true;
	}

	/// <summary>
	/// With an empty slot and room under the block limit, a block is created only if the target
	/// cell is clear. Blocked attempts add nothing. Hitting the limit plays the overstretch sound
	/// once per press. An occupied slot means the player pushed back toward an existing block:
	/// multilimb moves the selection there, single-limb contracts the selected block. That case
	/// returns true as well.
	/// </summary>
	private bool Expand(eBlockDirection direction)
	{
		bool expanded = false;
		
		if (m_selectedBlock.m_siblings[(int) direction] == null)
		{
			if (m_currBlocks < m_maxBlocks)
			{
				// The target cell is one block size from the selected block's centre in the chosen
				// direction.
				Vector3 newBlockPos = m_selectedBlock.transform.position + (Vector3) (m_selectedBlock.GetBlockSize(direction) * UNIT_DIRECTIONS[(int) direction]);
				RaycastHit2D boxHit = Physics2D.BoxCast(newBlockPos, m_blockPrefab.m_size * 0.9f, 0, Vector2.one, 0, LayerMask.GetMask(new []{"Ground", "Player"}));
				
				bool carryableBlockedExpand = false;
				// Upward growth is not blocked by a carried item, because items already sit above
				// the top block and StartCarrying moves them up as the stack grows.
				if (direction != eBlockDirection.Up)
				{
					RaycastHit2D carryableHit = Physics2D.BoxCast(newBlockPos, m_blockPrefab.m_size * 0.9f, 0, Vector2.one, 0, LayerMask.GetMask(new[] {"Carryable"}));
					if (carryableHit)
					{
						Carryable carryable = carryableHit.collider.gameObject.GetComponentInParent<Carryable>();
						if (carryable && carryable.IsCarrying())
						{
							carryableBlockedExpand = true;
						}
					}
				}
								
				if (!boxHit && !carryableBlockedExpand)
				{
					BodyBlock newBlock = Instantiate(m_blockPrefab, newBlockPos, Quaternion.identity);
					// The new block is parented to the selected one, so moving the root moves the
					// whole chain.
					newBlock.transform.SetParent(m_selectedBlock.transform);
					m_selectedBlock.SetNextSibling(direction, newBlock);
					newBlock.SetPrevSibling(DIRECTION_OPPOSITE[(int) direction], m_selectedBlock);
	
					SelectBlock(newBlock);
					m_soundExpand.Play();
					
					m_currBlocks++;
					expanded = true;
					
					UpdateSprites();
				}
			}
			else if (!m_playedOverstretch)
			{
				SystemAudio.Play(m_soundOverstretch);
				m_playedOverstretch = true;
			}
		}
		else
		{
			if (m_multilimb)
			{
				SelectBlock(m_selectedBlock.m_siblings[(int)direction]);
			}
			else
			{
				Contract(m_selectedBlock);
			}

			expanded = true;
		}

		return expanded;
	}

	private void SelectBlock(BodyBlock block)
	{
		if (block == null)
		{
			return;
		}
		if (m_selectedBlock != null)
		{
			m_selectedBlock.Deselect();
		}
		m_selectedBlock = block;
		m_selectedBlock.Select();
	}

	/// <summary>
	/// Only a non-root block with at most one link, that is a leaf, can be removed. Its parent's
	/// next link is cleared and the parent selected before Remove destroys the block.
	/// </summary>
	private bool Contract(BodyBlock block)
	{
		// cant delete root block
		bool contracted = false;
		if (m_rootBlock != block && block.GetSiblingCount() <= 1)
		{
			block.GetParentBlock().ClearNextSibling();
			SelectBlock(block.GetParentBlock());
			block.Remove();
			m_soundContract.Play();
			m_currBlocks--;
			contracted = true;

			UpdateSprites();
		}

		return contracted;
	}

	/// <summary>
	/// Assigns sprites by walking the chain from the root. One block gets the small head. Two
	/// blocks give the root a small body facing its next direction and the second block a head
	/// rotated that way. Longer chains give the root pants and the last block a head rotated by the
	/// direction leading into it. The block before the head gets a neck, and any other block gets a
	/// body whose corners come from its incoming and outgoing directions. Example: root→Up→Right
	/// gives pants U, a neck rotated Right with corners (Up, None), then a head rotated Right.
	/// </summary>
	private void UpdateSprites()
	{
		BodyBlock prev = null;
		BodyBlock curr = m_rootBlock;
		eBlockDirection prevDir = curr.GetNextSibling();
		eBlockDirection currDir = curr.GetNextSibling();
		BodyBlock next = curr.GetSibling(currDir);
		
		if (m_currBlocks == 1)
		{
			m_rootBlock.SetSprite(m_spriteHeadSmall);
			curr.SetCorners(eBlockDirection.None, eBlockDirection.None);
		}
		else if (m_currBlocks == 2)
		{
			switch (prevDir)
			{
				case eBlockDirection.Up:
				default:
					curr.SetSprite(m_spriteBodySmallU);
					break;
				case eBlockDirection.Right:
					curr.SetSprite(m_spriteBodySmallR);
					break;
				case eBlockDirection.Left:
					curr.SetSprite(m_spriteBodySmallL);
					break;
				case eBlockDirection.Down:
					curr.SetSprite(m_spriteBodySmallU, prevDir);
					break;
			}

			prev = curr;
			curr = next;
			next = curr.GetSibling(currDir);
			
			curr.SetSprite(m_spriteHead, currDir);
			curr.SetCorners(eBlockDirection.None, eBlockDirection.None);
		}
		else
		{
			while (curr != null)
			{
				if (next == null)
				{
					curr.SetSprite(m_spriteHead, prevDir);
					curr.SetCorners(eBlockDirection.None, eBlockDirection.None);
					break;
				}
				
				if (curr == m_rootBlock)
				{
					if (currDir == eBlockDirection.Up)
					{
						curr.SetSprite(m_spritePantsU);
						curr.SetCorners(eBlockDirection.None, eBlockDirection.None);
					}
					else
					{
						curr.SetSprite(m_spritePantsLR);
						curr.SetCorners(eBlockDirection.None, currDir);
					}
				}
				else if (next.GetNextSibling() == eBlockDirection.None)
				{
					curr.SetSprite(m_spriteNeck, currDir);
					curr.SetCorners(prevDir, eBlockDirection.None);
				}
				else
				{
					curr.SetSprite(m_spriteBody);
					curr.SetCorners(prevDir, currDir);
				}

				prev = curr;
				curr = next;

				if (curr != null)
				{
					prevDir = currDir;
					currDir = curr.GetNextSibling();
					next = curr.GetSibling(currDir);
				}
			}
		}
	}
}
