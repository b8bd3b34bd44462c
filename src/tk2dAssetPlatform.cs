/*
 * Serializable pair of a platform name and its asset scale factor.
 */
using UnityEngine;

[System.Serializable]
public class tk2dAssetPlatform
{
	public tk2dAssetPlatform(string name, float scale)
	{
		this.name = name;
		this.scale = scale;
	}

	public string name = string.Empty;
	public float scale = 1.0f;
}
