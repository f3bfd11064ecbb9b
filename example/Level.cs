/*
 * Builds one small test level and plays it one typed line at a time. The constructor clears
 * earlier engine state, names the layers, and fills the components' private fields through Set
 * before root.SetActive(true) wakes them. Run splits a line into immediate moves, held buttons and
 * a frame count, then advances EngineLoop that many frames. The walk direction and the frame
 * counter carry over between lines, and the getters give Program what it prints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

// The level that Unity would load from a scene, built in code under an inactive root: its serialized fields
// are set, then it is activated. Art and sounds are blank placeholders named after the fields they fill.
// Run() does the rest of the engine's part: a typed line becomes held buttons, the player's own moves and frames.
public class Level
{
	private readonly CharacterMovement m_movement;
	private readonly BodyBlockManager m_manager;
	private float m_walkDirection;
	private int m_frame;

	public Level(bool multilimb)
	{
		EngineLoop.Clear();
		foreach (eLayers layer in Enum.GetValues<eLayers>())
		{
			// Each layer is named after its enum member without the first letter, so eGround gives
			// Ground. The name is stored at the member's numeric value, the same number AddBox
			// puts on objects, so lookups by name find them.
			LayerMask.SetLayerName((int) layer, layer.ToString().Substring(1));
		}

		GameObject root = new GameObject("Level");
		root.SetActive(false);
		// The floor is 1 high and centred at y = -0.5, so its top is at y = 0, where the player's
		// feet and the bottoms of the key and target boxes rest. The second box spans x -3.5 to
		// -2.5 and y 1 to 2.
		AddBox("Floor", root, new Vector3(0, -0.5f, 0), new Vector2(40, 1), eLayers.eGround);
		AddBox("Ground", root, new Vector3(-3, 1.5f, 0), Vector2.one, eLayers.eGround);

		GameObject prefabs = new GameObject("Prefabs");
		// The template holder is never activated, so the template block never wakes, never runs in
		// a frame and never shows in FindObjectsOfType.
		prefabs.SetActive(false);
		BodyBlock block = AddBox("Block", prefabs, Vector3.zero, Vector2.one, eLayers.ePlayer).gameObject.AddComponent<BodyBlock>();
		// Adding the sprite before the corners makes it child 0 and the corners children 1 to 4,
		// which are the indices GetActiveCorners reads.
		AddChild("Sprite", block.gameObject, Vector3.zero).AddComponent<SpriteRenderer>();
		foreach (string corner in new[] { "TopLeft", "TopRight", "BottomLeft", "BottomRight" })
		{
			Set(block, "m_corner" + corner, AddChild(corner, block.gameObject, Vector3.zero));
		}

		GameObject player = AddChild("Player", root, new Vector3(0, 0.5f, 0));
		player.AddComponent<Rigidbody2D>();
		m_movement = player.AddComponent<CharacterMovement>();
		Set(m_movement, "m_feetTransform", AddChild("Feet", player, new Vector3(0, -0.5f, 0)).transform);
		Set(m_movement, "m_faceWalkingDirection", true);
		Set(m_movement, "m_speed", 5.0f);
		Set(m_movement, "m_jumpForce", 6.0f);
		Set(m_movement, "m_groundDetectDistance", 0.1f);
		Set(m_movement, "m_groundBoxDetectSize", new Vector2(0.8f, 0.1f));
		m_manager = AddChild("Body", player, Vector3.zero).AddComponent<BodyBlockManager>();
		// Instantiate points the copy's corner fields at its own cloned corners. The copy starts
		// with no parent and active, so it is awoken inside this call, before it moves under the
		// still inactive player.
		BodyBlock rootBlock = Object.Instantiate(block, player.transform.position, Quaternion.identity);
		rootBlock.transform.SetParent(player.transform);
		Set(m_manager, "m_multilimb", multilimb);
		Set(m_manager, "m_blockPrefab", block);
		Set(m_manager, "m_rootBlock", rootBlock);

		BoxCollider2D keyTrigger = AddBox("Key", root, new Vector3(3, 0.25f, 0), new Vector2(0.5f, 0.5f), eLayers.eCarryable);
		keyTrigger.isTrigger = true;
		AddBox("Solid", keyTrigger.gameObject, Vector3.zero, new Vector2(0.5f, 0.5f), eLayers.eCarryable);
		keyTrigger.gameObject.AddComponent<SpriteRenderer>().sprite = NewSprite("key", 0.5f);
		keyTrigger.gameObject.AddComponent<Animator>();
		Carryable key = keyTrigger.gameObject.AddComponent<Carryable>();
		Set(key, "m_typeId", "key");
		Set(key, "m_triggerCollision", keyTrigger);

		BoxCollider2D targetTrigger = AddBox("Target", root, new Vector3(6, 0.5f, 0), Vector2.one, eLayers.eTrigger);
		targetTrigger.isTrigger = true;
		CarryTarget target = targetTrigger.gameObject.AddComponent<CarryTarget>();
		Set(target, "m_typeId", "key");
		Set(target, "m_filledVisual", AddChild("Filled", target.gameObject, Vector3.zero));
		Set(target, "m_emptyVisual", AddChild("Empty", target.gameObject, Vector3.zero));

		GameObject exit = AddChild("Exit", root, new Vector3(8, 0.5f, 0));
		exit.AddComponent<SpriteRenderer>();
		foreach (Component component in new Component[] { m_movement, m_manager, key, exit.AddComponent<ExitSprite>() })
		{
			SetPlaceholders(component);
		}

		// Only now do the behaviours under the root wake, with every field above already set,
		// placeholders included.
		root.SetActive(true);
	}

	public CharacterMovement GetMovement()
	{
		return m_movement;
	}

	public BodyBlockManager GetManager()
	{
		return m_manager;
	}

	public int GetFrame()
	{
		return m_frame;
	}

	// The names of the block's active corners: its children after the sprite, as the prefab orders them.
	public static string GetActiveCorners(BodyBlock block)
	{
		return string.Join(" ", Enumerable.Range(1, 4).Select(block.transform.GetChild).Where(corner => corner.gameObject.activeSelf).Select(corner => corner.name));
	}

	// Words: button names held for the line's frames, a number of frames (1 if none), and the player's own moves:
	// "walk -1|0|1", "jump", "crouch", "stand" and "grow".
	public void Run(string line)
	{
		int frames = 1;
		List<string> buttons = new List<string>();
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < words.Length; i++)
		{
			switch (words[i])
			{
				case "walk":
					// walk takes the next word as its direction. That direction is reapplied
					// before every frame of this line and of later lines until another walk
					// changes it.
					m_walkDirection = float.Parse(words[++i]);
					break;
				// These moves act once, as the word is read and before any frame runs, however
				// many frames the line asks for.
				case "jump":
					m_movement.Jump();
					break;
				case "crouch":
				case "stand":
					m_movement.SetCrouching(words[i] == "crouch");
					break;
				case "grow":
					m_manager.IncreaseMaxBlocks();
					break;
				default:
					// Any other integer is the frame count, so "X 10" holds X for ten frames. A
					// count of zero or less runs no frame.
					if (int.TryParse(words[i], out int count))
					{
						frames = count;
					}
					else
					{
						buttons.Add(words[i]);
					}

					break;
			}
		}

		// The held set is replaced, so buttons missing from this line are released. A button that
		// was also held on the previous line's last frame gives no new GetButtonDown.
		Input.SetHeldButtons(buttons);
		for (int frame = 0; frame < frames; frame++)
		{
			m_movement.SetWalkDirection(new Vector3(m_walkDirection, 0, 0));
			EngineLoop.RunFrame();
			m_frame++;
		}
	}

	private static GameObject AddChild(string name, GameObject parent, Vector3 localPosition)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		child.transform.localPosition = localPosition;
		return child;
	}

	private static BoxCollider2D AddBox(string name, GameObject parent, Vector3 localPosition, Vector2 size, eLayers layer)
	{
		GameObject box = AddChild(name, parent, localPosition);
		box.layer = (int) layer;
		BoxCollider2D collider = box.AddComponent<BoxCollider2D>();
		collider.size = size;
		return collider;
	}

	private static Sprite NewSprite(string name, float size)
	{
		return new Sprite { name = name, bounds = new Bounds(Vector3.zero, new Vector3(size, size, 0)) };
	}

	private static void SetPlaceholders(Component component)
	{
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
		{
			// Stripping the two-letter prefix names the placeholder after its field, so m_icon
			// gives icon.
			string name = field.Name.Substring(2);
			if (field.FieldType == typeof(Sprite))
			{
				field.SetValue(component, NewSprite(name, 1.0f));
			}
			else if (field.FieldType == typeof(AudioCue))
			{
				AudioCue cue = ScriptableObject.CreateInstance<AudioCue>();
				// Each clip lasts 0.5 s, which is 25 frames of 0.02 s, and for that long its
				// AudioSource counts as playing.
				Set(cue, "m_clip", new AudioClip { name = name, length = 0.5f });
				field.SetValue(component, cue);
			}
		}
	}

	public static void Set(object target, string field, object value)
	{
		// The field is looked up on the exact runtime type, private and instance only. A name not
		// found there makes this throw NullReferenceException.
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
	}
}
