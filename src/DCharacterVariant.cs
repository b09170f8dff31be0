/*
 * Pairs a character with an avatar variant index. Sprite indexes AvatarSprites directly, so it
 * needs VariantId between 0 and the array length minus one.
 */
using System;
using UnityEngine;

[Serializable]
public struct DCharacterVariant
{
	public DCharacter Character;
	public int VariantId;

	public DCharacterVariant(DCharacter character, int variant = -1)
	{
		Character = character;
		VariantId = variant;
	}
	public Sprite Sprite { get {return Character.AvatarSprites[VariantId];} }
	public string Name { get { return Character.Name;} }
}
