/*
 * Shared enums for numbered layers and four block directions plus None.
 */
using UnityEngine;

public enum eLayers
{
	eDefault,
	eTransparentFX,
	eIgnoreRaycast,
	eBuiltin3,
	eWater,
	eGUI,
	eBuiltin6,
	eBuiltin7,
	/// <summary>
	/// Values follow declaration order, so eGround is 8; inserting entries renumbers later ones.
	/// </summary>
	eGround,
	ePlayer,
	eCarryable,
	eTrigger,
	eNoPause,
}

public enum eBlockDirection
{
	Up,
	Down,
	Left,
	Right,
	None,
}
