/*
 * Keeps one segment of a growing body: four neighbour slots indexed by direction, the previous and
 * next links that form the chain, an optional carried item, and the sprite and corner pieces that
 * show its place in the chain. Carrying always moves to the top of an upward stack: StartCarrying
 * climbs Up links, and SetNextSibling and Remove hand the item on when the stack above a block
 * changes. Selection only stores a flag and calls UpdateSprite.
 */
using UnityEngine;

public class BodyBlock : MonoBehaviour
{
	[SerializeField] private GameObject m_cornerTopLeft;
	[SerializeField] private GameObject m_cornerTopRight;
	[SerializeField] private GameObject m_cornerBottomLeft;
	[SerializeField] private GameObject m_cornerBottomRight;
	
	[SerializeField] private Sprite m_defaultSprite;
	[SerializeField] private Sprite m_leafSprite;
	
	private bool m_selected;

	/// <summary>
	/// World size of the block; offsets for new neighbours and for a carried item's height come
	/// from it.
	/// </summary>
	public Vector2 m_size = Vector2.one;
	private SpriteRenderer m_sprite;

	private Carryable m_carrying;
	/// <summary>
	/// One slot per direction, indexed by the integer value of eBlockDirection; m_prev and m_next
	/// record which slots hold the chain links.
	/// </summary>
	[HideInInspector] public BodyBlock[] m_siblings = new BodyBlock[4];
	private eBlockDirection m_prev = eBlockDirection.None;
	private eBlockDirection m_next = eBlockDirection.None;

	public eBlockDirection GetNextSibling()
	{
		return m_next;
	}

	public eBlockDirection GetPrevSibling()
	{
		return m_prev;
	}

	public BodyBlock GetSibling(eBlockDirection direction)
	{
		int directionIndex = (int) direction;
		// Values outside 0..3 return null instead of indexing past the four slots.
		return directionIndex >= 0 && directionIndex < 4 ? m_siblings[directionIndex] : null;
	}

	public bool IsCarrying()
	{
		return m_carrying != null;
	}

	public Carryable GetCarryable()
	{
		return m_carrying;
	}

	/// <summary>
	/// The item ends up on the highest block reachable by Up links. If the block directly above
	/// already carries something, the new item is refused. Example: a block 1 unit tall carrying an
	/// item 0.5 tall places it at local y = 0.5 + 0.25 = 0.75.
	/// </summary>
	public void StartCarrying(Carryable carryable)
	{
		if (m_siblings[(int) eBlockDirection.Up] != null)
		{
			if (m_siblings[(int) eBlockDirection.Up].IsCarrying())
			{
				return;
			}
			
			m_siblings[(int) eBlockDirection.Up].StartCarrying(carryable);
		}
		else
		{
			carryable.OnPickup();
			
			m_carrying = carryable;
			m_carrying.transform.SetParent(transform, false);
			m_carrying.transform.localPosition = new Vector2(0, m_size.y * 0.5f + (carryable.GetSize().y * 0.5f));
		}
	}

	/// <summary>
	/// m_carrying must be set, so callers check IsCarrying first.
	/// </summary>
	public void DropCarrying()
	{
		m_carrying.transform.SetParent(null);
		m_carrying.OnDrop();
		m_carrying = null;
	}

	public void Deselect()
	{
		m_selected = false;
		UpdateSprite();
	}

	public void Select()
	{
		m_selected = true;
		UpdateSprite();
	}

	public bool GetSelected()
	{
		return m_selected;
	}

	public Vector2 GetBlockSize()
	{
		return m_size;
	}

	/// <summary>
	/// Left and Right use the width; every other direction uses the height.
	/// </summary>
	public float GetBlockSize(eBlockDirection dir)
	{
		if (dir == eBlockDirection.Left || dir == eBlockDirection.Right)
		{
			return m_size.x;
		}
		else
		{
			return m_size.y;
		}
	}

	public int GetSiblingCount()
	{
		int count = 0;
		for (int i = 0; i < 4; i++)
		{
			if (m_siblings[i] != null)
			{
				count++;
			}
		}

		return count;
	}

	/// <summary>
	/// For a leaf block the only filled slot is the link to its previous block, so the first
	/// sibling found is that block.
	/// </summary>
	public BodyBlock GetParentBlock()
	{
		return GetFirstSibling();
	}

	public BodyBlock GetFirstSibling()
	{
		for (int i = 0; i < 4; i++)
		{
			if (m_siblings[i] != null)
			{
				return m_siblings[i];
			}
		}

		return null;
	}

	public eBlockDirection GetFirstSiblingDirection()
	{
		for (int i = 0; i < 4; i++)
		{
			if (m_siblings[i] != null)
			{
				return (eBlockDirection)i;
			}
		}

		// Left is returned when no slot is filled.
		return eBlockDirection.Left;
	}

	public void Remove()
	{
		if (m_carrying)
		{
			// The carried item goes to the block below. That block's Up link is cleared first, so
			// its StartCarrying does not climb back into this block while it is being destroyed.
			BodyBlock sibling = m_siblings[(int) eBlockDirection.Down];
			if (sibling != null)
			{
				sibling.m_siblings[(int) eBlockDirection.Up] = null;
				sibling.StartCarrying(m_carrying);
			}
			else
			{
				DropCarrying();
			}
		}
		
		Destroy(gameObject);
	}

	public void ClearNextSibling()
	{
		m_next = eBlockDirection.None;
	}

	public void ClearPrevSibling()
	{
		m_prev = eBlockDirection.None;
	}

	public void SetNextSibling(eBlockDirection dir, BodyBlock block)
	{
		m_siblings[(int) dir] = block;
		m_next = dir;

		// An item carried here must move up onto the new upper block, because only the highest
		// block in an Up stack holds it.
		if (dir == eBlockDirection.Up)
		{
			if (IsCarrying())
			{
				m_siblings[(int) dir].StartCarrying(m_carrying);
				m_carrying = null;
			}
		}
	}

	public void SetPrevSibling(eBlockDirection dir, BodyBlock block)
	{
		m_siblings[(int) dir] = block;
		m_prev = dir;
	}

	public void ClearSiblings()
	{
		for (int i = 0; i < 4; i++)
		{
			m_siblings[i] = null;
		}
		
		m_next = eBlockDirection.None;
		m_prev = eBlockDirection.None;
	}

	/// <summary>
	/// The renderer is looked up here as well as in Start, because sprites can be set before this
	/// block's Start runs. The sprite is rotated toward the given direction: Left 90°, Right -90°,
	/// Down 180°, any other value 0°.
	/// </summary>
	public void SetSprite(Sprite sprite, eBlockDirection direction = eBlockDirection.None)
	{
		if (m_sprite == null)
		{
			m_sprite = GetComponentInChildren<SpriteRenderer>();
		}

		if (m_sprite == null)
		{
			return;
		}

		m_sprite.sprite = sprite;

		if (direction == eBlockDirection.Left)
		{
			m_sprite.transform.localRotation = Quaternion.Euler(0, 0, 90);
		}
		else if (direction == eBlockDirection.Right)
		{
			m_sprite.transform.localRotation = Quaternion.Euler(0, 0, -90);
		}
		else if (direction == eBlockDirection.Down)
		{
			m_sprite.transform.localRotation = Quaternion.Euler(0, 0, 180);
		}
		else
		{
			m_sprite.transform.localRotation = Quaternion.Euler(0, 0, 0);
		}
	}

	/// <summary>
	/// Each edge direction sets two of four flags, and each flag turns one corner object on.
	/// Example: fromDir Right sets top and right, toDir Up adds bottom, so the first three corner
	/// objects show and m_cornerBottomRight is hidden. None sets no flag.
	/// </summary>
	public void SetCorners(eBlockDirection fromDir, eBlockDirection toDir)
	{
		bool top = false;
		bool bottom = false;
		bool right = false;
		bool left = false;

		switch (fromDir)
		{
			case eBlockDirection.Down:
				top = true;
				bottom = true;
				break;
			case eBlockDirection.Up:
				right = true;
				left = true;
				break;
			case eBlockDirection.Right:
				top = true;
				right = true;
				break;
			case eBlockDirection.Left:
				bottom = true;
				left = true;
				break;
		}
		
		switch (toDir)
		{
			case eBlockDirection.Down:
				right = true;
				left = true;
				break;
			case eBlockDirection.Up:
				top = true;
				bottom = true;
				break;
			case eBlockDirection.Right:
				bottom = true;
				left = true;
				break;
			case eBlockDirection.Left:
				top = true;
				right = true;
				break;
		}

		m_cornerTopLeft.SetActive(top);
		m_cornerTopRight.SetActive(bottom);
		m_cornerBottomLeft.SetActive(right);
		m_cornerBottomRight.SetActive(left);
	}

	private void Start()
	{
		if (m_sprite == null)
		{
			m_sprite = GetComponentInChildren<SpriteRenderer>();
		}

		UpdateSprite();
	}

	private void Update()
	{
	}

	private void UpdateSprite()
	{
	}
}
