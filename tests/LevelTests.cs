/*
 * Tests drive the level only through Level.Run input lines and then read the game's state from its
 * getters or from scene-wide FindObjectsOfType queries. Sounds are checked by counting console
 * lines, because the stub AudioSource.Play writes "sound: " plus the clip name each time a clip
 * starts. xUnit builds a new LevelTests instance for each test, so each test gets its own captured
 * console and a new level. Tests that need a differently set-up level assign a new Level to
 * m_level partway through.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Each test plays a freshly built level of the example frame by frame, with held buttons, as the game runs.
public class LevelTests
{
	/// <summary>
	/// Collects everything written to Console during one test, which CountSounds then scans.
	/// </summary>
	private readonly StringWriter m_console = new StringWriter();
	private Level m_level = new Level(false);

	public LevelTests()
	{
		// SetOut replaces the process-wide Console writer, so from here on every played sound is
		// written into this instance's m_console.
		Console.SetOut(m_console);
	}

	[Fact]
	public void ExpandAddsASelectedBlockAndRepeatsWhileHeld()
	{
		// Holding ExpandRight for five frames adds exactly one block and plays one expand sound.
		// Holding on at 240 with no release in between then adds a third block.
		m_level.Run("ExpandRight 5");
		BodyBlock[] blocks = GetBlocks();
		Assert.Equal(2, m_level.GetManager().GetCurrentBlocks());
		Assert.Equal(new Vector3(1, 0.5f, 0), blocks[1].transform.position);
		Assert.True(blocks[1].GetSelected());
		Assert.False(blocks[0].GetSelected());
		Assert.Equal(1, CountSounds("soundExpand"));
		m_level.Run("ExpandRight");
		Assert.Equal(3, GetBlocks().Length);
	}

	[Fact]
	public void ExpandIsRefusedIntoGroundTheBodyAndACarriedItem()
	{
		// Walking left 30 frames takes the body under ground (450 shows ground above after walking
		// left), so the up expansion is refused and one block remains.
		m_level.Run("walk -1 30");
		Press("walk 0 ExpandUp");
		Assert.Single(GetBlocks());

		m_level = new Level(false);
		// Right, up and left make four blocks, and down would land on the body. "grow" is added so
		// that the refusal comes from the body and not from the four-block maximum seen at 264.
		Press("ExpandRight", "ExpandUp", "ExpandLeft", "grow ExpandDown");
		Assert.Equal(4, GetBlocks().Length);

		m_level = new Level(false);
		// After walking right 30 frames, block 0 carries the key, and only two of the three
		// expansions succeed.
		Press("walk 1 30", "walk 0 ExpandLeft", "ExpandUp", "ExpandRight");
		Assert.True(GetBlocks()[0].IsCarrying());
		Assert.Equal(3, GetBlocks().Length);
	}

	[Fact]
	public void ExpandOverstretchesAtTheMaximumUntilItGrowsAndBacktracksByContracting()
	{
		// The first three presses reach the maximum of four blocks. The held "ExpandUp 20" and the
		// last press each play one overstretch sound, so the count is 2.
		Press("ExpandUp", "ExpandUp", "ExpandUp", "ExpandUp 20", "ExpandUp");
		Assert.Equal(4, GetBlocks().Length);
		Assert.Equal(2, CountSounds("soundOverstretch"));
		Press("grow ExpandUp");
		Assert.Equal(5, GetBlocks().Length);
		// Expanding back toward the previous block contracts instead: the count drops to 4, block
		// index 3 becomes selected, and one contract sound plays.
		Press("ExpandDown");
		Assert.Equal(4, m_level.GetManager().GetCurrentBlocks());
		Assert.Equal(4, GetBlocks().Length);
		Assert.True(GetBlocks()[3].GetSelected());
		Assert.Equal(1, CountSounds("soundContract"));
	}

	[Fact]
	public void ContractPullsTheTailTowardTheHead()
	{
		// Three blocks become two, the movement root moves to x 1, and the two remaining blocks
		// link to each other as left and right siblings.
		Press("ExpandRight", "ExpandRight", "Contract");
		BodyBlock[] blocks = GetBlocks();
		Assert.Equal(new Vector3(1, 0.5f, 0), m_level.GetMovement().transform.position);
		Assert.Equal(2, blocks.Length);
		Assert.Equal(2, m_level.GetManager().GetCurrentBlocks());
		Assert.Same(blocks[1], blocks[0].GetSibling(eBlockDirection.Right));
		Assert.Same(blocks[0], blocks[1].GetSibling(eBlockDirection.Left));
		Assert.Equal(new Vector3(2, 0.5f, 0), blocks[1].transform.position);
		// The first press shrinks two blocks to one. The second press has only one block to work
		// on and changes nothing, so the total is two contract sounds.
		Press("Contract", "Contract");
		Assert.Equal(new Vector3(2, 0.5f, 0), Assert.Single(GetBlocks()).transform.position);
		Assert.Equal(1, m_level.GetManager().GetCurrentBlocks());
		Assert.Equal(2, CountSounds("soundContract"));
	}

	[Fact]
	public void ContractHandsTheRemovedBlocksItemToTheRootAndDropsTheRootsToTheFloor()
	{
		// Shrinking four blocks back to one leaves that block carrying, because each removed block
		// passes its item on to the root.
		Press("ExpandRight", "ExpandRight", "ExpandRight", "Contract", "Contract", "Contract");
		Assert.True(Assert.Single(GetBlocks()).IsCarrying());
		// After one more expand and contract, 50 idle frames let the dropped key fall; it ends
		// unparented at y 0.25, checked to three decimals.
		Press("ExpandRight", "Contract", "50");
		Carryable key = GetKey();
		Assert.False(key.IsCarrying());
		Assert.Null(key.transform.parent);
		Assert.Equal(0.25, key.transform.position.y, 3);
	}

	[Fact]
	public void MultilimbSelectsSiblingsAndContractsOnlyTheSelectedEnd()
	{
		// Multilimb behaviour is tested on a level built with true. Here the selection moves to a
		// sibling, and only the selected end is contracted.
		m_level = new Level(true);
		Press("ExpandRight", "ExpandRight", "ExpandLeft", "Contract");
		Assert.Equal(3, GetBlocks().Length);
		Assert.True(GetBlocks()[1].GetSelected());
		Press("ExpandLeft", "Contract");
		Assert.Equal(3, GetBlocks().Length);
		Assert.True(GetBlocks()[0].GetSelected());
		Press("ExpandRight", "ExpandRight", "Contract");
		Assert.Equal(2, GetBlocks().Length);
		Assert.True(GetBlocks()[1].GetSelected());
	}

	[Theory]
	[InlineData("Right", "spriteBodySmallR", 0, -90)]
	[InlineData("Left", "spriteBodySmallL", 0, 90)]
	[InlineData("Up", "spriteBodySmallU", 0, 0)]
	[InlineData("Down", "spriteBodySmallU", 180, 180)]
	public void TwoBlocksShowASmallBodyAndAHeadTurnedAway(string direction, string body, float bodyRotation, float headRotation)
	{
		// Lifting the body to y 3 leaves empty space below it, so the Down case can expand as the
		// other directions do.
		m_level.GetMovement().transform.position = new Vector3(0, 3, 0);
		m_level.Run("Expand" + direction);
		AssertLook(GetBlocks()[0], body, bodyRotation, "");
		AssertLook(GetBlocks()[1], "spriteHead", headRotation, "");
	}

	[Fact]
	public void OneBlockIsASmallHeadAndLongerBodiesShowPantsBodyNeckAndHead()
	{
		m_level.Run("");
		AssertLook(GetBlocks()[0], "spriteHeadSmall", 0, "");
		Press("ExpandRight", "ExpandRight", "ExpandRight");
		BodyBlock[] blocks = GetBlocks();
		// Corners are compared as the space-separated names returned by Level.GetActiveCorners. A
		// middle block reports all four, and the ends report only the side that faces inward.
		AssertLook(blocks[0], "spritePantsLR", 0, "TopRight BottomRight");
		AssertLook(blocks[1], "spriteBody", 0, "TopLeft TopRight BottomLeft BottomRight");
		AssertLook(blocks[2], "spriteNeck", -90, "TopLeft BottomLeft");
		AssertLook(blocks[3], "spriteHead", -90, "");

		m_level = new Level(false);
		Press("ExpandUp", "ExpandUp");
		AssertLook(GetBlocks()[0], "spritePantsU", 0, "");
	}

	[Fact]
	public void ABlockTouchingTheKeyCarriesItOnTopOfItsColumn()
	{
		// "grow" lifts the four-block maximum. The fourth block, at x 3, picks up the key and
		// holds it at y 1.25.
		Press("ExpandRight", "ExpandRight", "ExpandRight", "grow");
		Carryable key = GetKey();
		Assert.True(GetBlocks()[3].IsCarrying());
		Assert.Equal(new Vector3(3, 1.25f, 0), key.transform.position);
		Assert.Equal("Pickup", key.GetComponent<Animator>().GetState());
		Press("ExpandUp");
		Assert.Equal(new Vector3(3, 2.25f, 0), key.transform.position);
		// Contracting back down lowers the key by one unit while block 3 keeps it, and only one
		// pickup sound plays in total.
		Press("ExpandDown");
		Assert.True(GetBlocks()[3].IsCarrying());
		Assert.Equal(new Vector3(3, 1.25f, 0), key.transform.position);
		Assert.Equal(1, CountSounds("soundPickUp"));
	}

	[Fact]
	public void TheKeyCarriedIntoTheTargetFillsIt()
	{
		CarryTarget target = Object.FindObjectsOfType<CarryTarget>()[0];
		m_level.Run("walk 1 60");
		Assert.True(target.IsFilled());
		Assert.Empty(Object.FindObjectsOfType<Carryable>());
		Assert.False(GetBlocks()[0].IsCarrying());
		Assert.Equal(1, CountSounds("soundDrop"));
	}

	[Fact]
	public void AnotherTypeLeavesTheTargetEmptyUnlessItLiesInTheTilePalette()
	{
		// Giving the key the type id "coin" keeps the target empty and the key carried.
		// Reparenting the target under an object named Tile Palette is enough to make IsFilled
		// true.
		Level.Set(GetKey(), "m_typeId", "coin");
		m_level.Run("walk 1 60");
		CarryTarget target = Object.FindObjectsOfType<CarryTarget>()[0];
		Assert.False(target.IsFilled());
		Assert.True(GetKey().IsCarrying());
		target.transform.SetParent(new GameObject("Tile Palette").transform);
		Assert.True(target.IsFilled());
	}

	[Fact]
	public void TheExitOpensOnceEveryTargetIsFilled()
	{
		ExitSprite exit = Object.FindObjectsOfType<ExitSprite>()[0];
		// After 40 frames the target is still empty. Twenty more frames fill it, and the exit is
		// open once the walk stops, playing one door sound.
		m_level.Run("walk 1 40");
		Assert.False(exit.IsOpen());
		Assert.Equal("closedSprite", exit.GetComponent<SpriteRenderer>().sprite.name);
		m_level.Run("walk 1 20");
		m_level.Run("walk 0 10");
		Assert.True(exit.IsOpen());
		Assert.Equal("openSprite", exit.GetComponent<SpriteRenderer>().sprite.name);
		Assert.Equal(1, CountSounds("doorsound"));
	}

	[Fact]
	public void WalkingMovesAndFacesThePlayerWithASoundThatFadesOnStop()
	{
		CharacterMovement movement = m_level.GetMovement();
		// Ten frames of walking left move the body one unit and set localScale.x to -1, so it
		// faces left.
		m_level.Run("walk -1 10");
		Assert.Equal(-1, movement.transform.position.x, 3);
		Assert.Equal(-1, movement.transform.localScale.x);
		Assert.True(movement.GetWalking());
		AudioSource walk = Object.FindObjectsOfType<AudioSource>().Single(source => source.clip.name == "soundWalk");
		// Two frames after stopping, the walk sound is partway through its fade. After five more
		// frames the source has stopped.
		m_level.Run("walk 0 2");
		Assert.False(movement.GetWalking());
		Assert.InRange(walk.volume, 0.1f, 0.9f);
		m_level.Run("5");
		Assert.False(walk.isPlaying);

		// Walking right while crouching leaves x at -1, and the jump on the next line plays no
		// jump sound.
		m_level.Run("crouch walk 1 10");
		m_level.Run("jump");
		Assert.Equal(-1, movement.transform.position.x, 3);
		Assert.Equal(0, CountSounds("soundJump"));
	}

	[Fact]
	public void JumpWorksOnTheGroundJustAfterLeavingItAndJustBeforeLanding()
	{
		CharacterMovement movement = m_level.GetMovement();
		m_level.Run("jump 30");
		Assert.True(movement.transform.position.y > 2);
		// The jump is pressed 27 frames after the first one, while the body is still in the air. A
		// second jump sound with no land sound shows that the early press jumped on contact.
		m_level.Run("27");
		m_level.Run("jump 10");
		Assert.Equal(2, CountSounds("soundJump"));
		Assert.Equal(0, CountSounds("soundLand"));
		m_level.Run("70");
		Assert.True(movement.GetGrounded());
		Assert.Equal(1, CountSounds("soundLand"));

		// Placed in the air and left for two frames, the body is not grounded, yet the jump still
		// plays a third jump sound.
		movement.transform.position = new Vector3(0, 3, 0);
		m_level.Run("2");
		Assert.False(movement.GetGrounded());
		m_level.Run("jump");
		Assert.Equal(3, CountSounds("soundJump"));
	}

	[Fact]
	public void ThereIsNoStandingRoomWithGroundAboveAnyBlock()
	{
		Press("ExpandRight", "ExpandRight");
		Assert.True(m_level.GetManager().GetHasStandingRoom());
		// After walking 50 frames left, ground lies above a block, so GetHasStandingRoom turns
		// false.
		m_level.Run("walk -1 50");
		Assert.False(m_level.GetManager().GetHasStandingRoom());
	}

	[Fact]
	public void SystemAudioReusesStoppedSourcesAndFadesOutOnStop()
	{
		// The clip lasts 0.5 s. A second Play while the first source is still sounding gets
		// another source. After 26 frames the first source has ended, so the next Play reuses it.
		AudioCue cue = ScriptableObject.CreateInstance<AudioCue>();
		Level.Set(cue, "m_clip", new AudioClip { name = "cue", length = 0.5f });
		AudioSource first = SystemAudio.Play(cue);
		Assert.NotSame(first, SystemAudio.Play(cue));
		m_level.Run("26");
		Assert.Same(first, SystemAudio.Play(cue));
		SystemAudio.Stop(first, 0.1f);
		m_level.Run("2");
		// A volume of 0.6 after two frames fits a linear fade from 1 over 0.1 s with frames of
		// 0.02 s. At that step, 26 frames make 0.52 s, which outlasts the clip.
		Assert.Equal(0.6, first.volume, 3);
		Assert.True(first.isPlaying);
		m_level.Run("4");
		Assert.False(first.isPlaying);
	}

	// Each line is held for its frames, then released for one frame.
	private void Press(params string[] lines)
	{
		foreach (string line in lines)
		{
			m_level.Run(line);
			// The empty line releases every button, so the next line starts as a fresh press and
			// not as a held one.
			m_level.Run("");
		}
	}

	private static BodyBlock[] GetBlocks()
	{
		return Object.FindObjectsOfType<BodyBlock>();
	}

	private static Carryable GetKey()
	{
		return Object.FindObjectsOfType<Carryable>()[0];
	}

	private int CountSounds(string clip)
	{
		// Only whole lines equal to "sound: " plus the clip name count, so a longer clip name that
		// begins with the same text is not counted.
		return m_console.ToString().Split('\n').Count(line => line == "sound: " + clip);
	}

	private static void AssertLook(BodyBlock block, string sprite, float rotation, string corners)
	{
		// The block's look is taken from the first SpriteRenderer under it; the checks read its
		// sprite name and its local z rotation.
		SpriteRenderer renderer = block.GetComponentInChildren<SpriteRenderer>();
		Assert.Equal(sprite, renderer.sprite.name);
		Assert.Equal(rotation, renderer.transform.localRotation.eulerAngles.z);
		Assert.Equal(corners, Level.GetActiveCorners(block));
	}
}
