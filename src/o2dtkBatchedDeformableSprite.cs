using UnityEngine;

/// <summary>
/// One sprite of an o2dtkDeformableSpriteBatcher. Positions come in pairs, with one colour a
/// position and one reversedTriangulationQuad entry a quad (pair of pairs).
/// </summary>
[System.Serializable]
public class o2dtkBatchedDeformableSprite
{
	public int spriteId;
	public int parentId = -1;
	public Vector3[] positions = new Vector3[0];
	public Color[] colors = new Color[0];
	public float firstPairUVCrop;
	public float lastPairUVCrop;
	public bool horizontalPairs;
	public bool[] reversedTriangulationQuad = new bool[0];
	public Vector3 position;
	public Quaternion rotation = Quaternion.identity;
	public Vector3 localScale = Vector3.one;

	/// <summary>
	/// True when there is at least one quad to draw.
	/// </summary>
	public bool IsDrawn
	{
		get { return positions.Length >= 4; }
	}
}
