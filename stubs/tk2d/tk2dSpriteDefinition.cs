// Stand-in for 2D Toolkit (tk2d): only the members that the game's scripts call.
using UnityEngine;

[System.Serializable]
public class tk2dSpriteDefinition
{
	public string name;
	// bottom-left, bottom-right, top-left, top-right
	public Vector2[] uvs;
	public Material materialInst;
}
