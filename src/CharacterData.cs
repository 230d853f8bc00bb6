/*
 * Serializable record for one character: position, id, unlock values and an unlocked flag.
 */
using System;

[Serializable]
public class CharacterData
{
	public int index;

	public string id;

	public int unlockFree;

	public int unlockCost;

	public int costUnlock;

	public bool isUnlocked;
}
