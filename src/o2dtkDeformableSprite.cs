using UnityEngine;

/// <summary>
/// A tk2d sprite whose quads follow given points, drawn by an o2dtkDeformableSpriteBatcher on
/// the same GameObject.
/// </summary>
[AddComponentMenu("Organic2D/tk2d Deformable Sprite")]
public class o2dtkDeformableSprite : MonoBehaviour
{
	/// <summary>
	/// Makes a GameObject named spriteName holding one batched sprite of the given points, all in
	/// one colour, and builds its mesh.
	/// </summary>
	public static o2dtkDeformableSprite CreateDeformableSprite(tk2dSpriteCollectionData collection, string spriteName, Vector3[] positions, Color color, bool reversedTriangulation, bool horizontalPairs)
	{
		o2dtkBatchedDeformableSprite batchedSprite = new o2dtkBatchedDeformableSprite();
		batchedSprite.spriteId = collection.GetSpriteIdByName(spriteName);
		batchedSprite.positions = positions;
		batchedSprite.colors = new Color[positions.Length];
		for (int i = 0; i < positions.Length; ++i)
			batchedSprite.colors[i] = color;
		batchedSprite.reversedTriangulationQuad = new bool[positions.Length / 2 - 1];
		for (int i = 0; i < batchedSprite.reversedTriangulationQuad.Length; ++i)
			batchedSprite.reversedTriangulationQuad[i] = reversedTriangulation;
		batchedSprite.horizontalPairs = horizontalPairs;

		GameObject go = new GameObject(spriteName);
		o2dtkDeformableSprite deformableSprite = go.AddComponent<o2dtkDeformableSprite>();
		// Awake has already built an empty mesh, before the sprite was given
		o2dtkDeformableSpriteBatcher batcher = go.AddComponent<o2dtkDeformableSpriteBatcher>();
		batcher.spriteCollection = collection;
		batcher.batchedSprites = new o2dtkBatchedDeformableSprite[] { batchedSprite };
		batcher.Build();
		return deformableSprite;
	}

	// Definition uvs are bottom-left, bottom-right, top-left, top-right. Without horizontalPairs
	// the first pair is the left edge and the last the right edge, each (bottom, top); with it the
	// first pair is the bottom edge and the last the top edge, each (right, left).

	public static Vector2 GetFirstPairFirstPointDefaultUV(tk2dSpriteDefinition def, bool horizontalPairs)
	{
		return horizontalPairs ? def.uvs[1] : def.uvs[0];
	}

	public static Vector2 GetFirstPairSecondPointDefaultUV(tk2dSpriteDefinition def, bool horizontalPairs)
	{
		return horizontalPairs ? def.uvs[0] : def.uvs[2];
	}

	public static Vector2 GetLastPairFirstPointDefaultUV(tk2dSpriteDefinition def, bool horizontalPairs)
	{
		return horizontalPairs ? def.uvs[3] : def.uvs[1];
	}

	public static Vector2 GetLastPairSecondPointDefaultUV(tk2dSpriteDefinition def, bool horizontalPairs)
	{
		return horizontalPairs ? def.uvs[2] : def.uvs[3];
	}
}
