/*
 * Serializable entry pairing a resource GUID with an asset name and GUID.
 */
using UnityEngine;

[System.Serializable]
public class tk2dResourceTocEntry
{
	public string resourceGUID = string.Empty;
	public string assetName = string.Empty;
	public string assetGUID = string.Empty;
}
