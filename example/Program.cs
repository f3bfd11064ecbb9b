/*
 * Builds the level, passing true when any argument is exactly multilimb, then reads standard input
 * to its end. After running each line it prints the frame, the player's position and flags, the
 * block counts, and one line for each block, carryable, target and exit in the active hierarchy.
 */
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

// The start: plays the level from typed lines (see Level.Run and the README) and prints what it shows after each line.
Level level = new Level(args.Contains("multilimb"));
string line;
while ((line = Console.ReadLine()) != null)
{
	level.Run(line);
	CharacterMovement movement = level.GetMovement();
	BodyBlockManager manager = level.GetManager();
	Console.WriteLine($"frame {level.GetFrame()}: player {Show(movement.transform.position)}{(movement.GetGrounded() ? " grounded" : "")}{(movement.GetWalking() ? " walking" : "")}");
	Console.WriteLine($"  blocks {manager.GetCurrentBlocks()}/{manager.GetMaxBlocks()}, standing room {manager.GetHasStandingRoom()}");
	// Inactive objects are skipped, so the template block is never listed.
	foreach (BodyBlock block in Object.FindObjectsOfType<BodyBlock>())
	{
		SpriteRenderer sprite = block.GetComponentInChildren<SpriteRenderer>();
		Console.WriteLine($"  block {Show(block.transform.position)} {sprite.sprite.name} {sprite.transform.localRotation.eulerAngles.z} corners [{Level.GetActiveCorners(block)}]{(block.GetSelected() ? " selected" : "")}{(block.IsCarrying() ? " carrying " + block.GetCarryable().GetTypeId() : "")}");
	}

	foreach (Carryable carryable in Object.FindObjectsOfType<Carryable>())
	{
		Console.WriteLine($"  {carryable.GetTypeId()} {Show(carryable.transform.position)}{(carryable.IsCarrying() ? " carried" : "")}");
	}

	foreach (CarryTarget target in Object.FindObjectsOfType<CarryTarget>())
	{
		Console.WriteLine($"  target {Show(target.transform.position)} {(target.IsFilled() ? "filled" : "empty")}");
	}

	foreach (ExitSprite exit in Object.FindObjectsOfType<ExitSprite>())
	{
		Console.WriteLine($"  exit {exit.GetComponent<SpriteRenderer>().sprite.name}, open {exit.IsOpen()}");
	}
}

static string Show(Vector3 position)
{
	// At most two decimals are shown, with trailing zeros dropped: 0.5 shows as 0.5, 3.0 as 3 and
	// 1.256 as 1.26.
	return $"({position.x:0.##}, {position.y:0.##})";
}
