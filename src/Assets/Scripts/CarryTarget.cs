/*
 * Marks a slot filled when a block carrying an item with the same type id stays inside its
 * trigger. The item is destroyed, the drop sound plays, and the visuals swap from empty to filled.
 */
using UnityEngine;

public class CarryTarget : MonoBehaviour
{
	[SerializeField] private string m_typeId;
	[SerializeField] private GameObject m_filledVisual;
	[SerializeField] private GameObject m_emptyVisual;
	
	private bool m_filled;

	public bool IsFilled()
	{
		// A target under an object named "Tile Palette" always reports filled.
		if (transform.parent && transform.parent.name== "Tile Palette")
		{
			return true;
		}
		else
		{
			return m_filled;
		}
	}

	private void Awake()
	{
		SetFilled(false);
	}

	private void OnTriggerStay2D(Collider2D collider)
	{
		// Once filled, the target accepts nothing more.
		if (m_filled)
		{
			return;
		}

		BodyBlock block = collider.GetComponent<BodyBlock>();
		if (block && block.IsCarrying())
		{
			Carryable carryable = block.GetCarryable();
			if (carryable.GetTypeId() == m_typeId)
			{
				SystemAudio.Play(carryable.GetDropSound());
				Destroy(carryable.gameObject);
				SetFilled(true);
			}
		}
	}

	private void SetFilled(bool filled)
	{
		m_filled = filled;
		m_emptyVisual.SetActive(!filled);
		m_filledVisual.SetActive(filled);
	}
}
