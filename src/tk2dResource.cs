/*
 * ScriptableObject asset that holds a reference to another object.
 */
using UnityEngine;

public class tk2dResource : ScriptableObject
{
	public Object objectReference;
}
