// Stand-in for 2D Toolkit (tk2d): only the members that the game's scripts call.
using UnityEngine;

public class tk2dSprite : MonoBehaviour
{
	public Vector3 scale = Vector3.one;
}
