// Stand-in for 2D Toolkit (tk2d): only the members that the game's scripts call.
using UnityEngine;

public class tk2dSpriteCollectionData : MonoBehaviour
{
	public tk2dSpriteDefinition[] spriteDefinitions;
	public bool premultipliedAlpha;

	public tk2dSpriteCollectionData inst
	{
		get { return this; }
	}

	/// <summary>
	/// The index of the definition with this name, or -1 when there is none.
	/// </summary>
	public int GetSpriteIdByName(string name)
	{
		for (int i = 0; i < spriteDefinitions.Length; ++i)
			if (spriteDefinitions[i].name == name)
				return i;
		return -1;
	}
}
