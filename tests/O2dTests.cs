/*
 * xUnit tests that drive the sprite edge generator, the deformable sprite batcher and the sprite
 * prototype in a scene that EngineLoop.Clear empties before each test. Generate builds a generator
 * from a coloured polygon and eight definitions named from names, and the tests then find each
 * generated sprite by name and compare its mesh points, shifted by its local position, within a
 * small tolerance. The generator tests check corner and strip placement, corner merging and
 * inserted corners. The batcher test checks draw order, parent remapping, submeshes, uvs, colours
 * and transforms, and the prototype test checks that a second Initialize keeps its first values.
 */
using UnityEngine;
using Xunit;

public class O2dTests
{
	/// <summary>
	/// xUnit makes a new instance for each test, so this clear runs before every test and
	/// GameObject.Find sees only that test's objects.
	/// </summary>
	public O2dTests()
	{
		EngineLoop.Clear();
	}

	/// <summary>
	/// Suffixes in the order the tests index their expected data: the expected corner boxes at (-5,
	/// 5), (5, 5), (5, -5), (-5, -5) come first, then the four strips.
	/// </summary>
	static readonly string[] names = { "tlcv", "trcv", "brcv", "blcv", "t", "r", "b", "l" };

	static Vector3 V(float x, float y) { return new Vector3(x, y, 0); }

	static Vector2 U(float u, float v) { return new Vector2(u, v); }

	// Definition uvs: bottom-left, bottom-right, top-left, top-right
	static readonly Vector2[] uvs = { U(0, 0), U(1, 0), U(0, 1), U(1, 1) };

	static Mesh MeshOf(string name) { return GameObject.Find("g" + name).GetComponent<MeshFilter>().sharedMesh; }

	// A corner: bottom-left, top-left, bottom-right, top-right of a unit box
	static Vector3[] Box(float x, float y) { return new[] { V(x - .5f, y - .5f), V(x - .5f, y + .5f), V(x + .5f, y - .5f), V(x + .5f, y + .5f) }; }

	/// <summary>
	/// Compares pairwise by distance with a 1e-4 tolerance, so the point order must match as well
	/// as the positions.
	/// </summary>
	static void Near(Vector3[] expected, Vector3[] actual)
	{
		Assert.Equal(expected.Length, actual.Length);
		for (int i = 0; i < expected.Length; i++)
			Assert.True((expected[i] - actual[i]).magnitude < 1e-4f, expected[i] + " != " + actual[i]);
	}

	// The sprite's points in its root's space
	static Vector3[] Points(string name)
	{
		// The offset is added to a clone rather than to the array the mesh returned.
		var points = (Vector3[])MeshOf(name).vertices.Clone();
		for (int i = 0; i < points.Length; i++)
			points[i] += GameObject.Find("g" + name).transform.localPosition;
		return points;
	}

	static o2dSpriteEdgeGenerator Generate(params Vector3[] vertices)
	{
		var defs = new tk2dSpriteDefinition[names.Length];
		// Every definition shares the same uvs and gets its own material, and is named with the
		// same "g" prefix that is set as spritesBaseName.
		for (int i = 0; i < names.Length; i++)
			defs[i] = new tk2dSpriteDefinition { name = "g" + names[i], uvs = uvs, materialInst = new Material() };
		var generator = new GameObject("g").AddComponent<o2dSpriteEdgeGenerator>();
		generator.spriteSource = new GameObject("c").AddComponent<tk2dSpriteCollectionData>();
		generator.spriteSource.spriteDefinitions = defs;
		generator.spritesBaseName = "g";
		generator.inputPolygon = new GameObject("p").AddComponent<o2dDeformablePolygon>();
		generator.inputPolygon.Vertices = vertices;
		// Each vertex's colour tells where it is
		generator.inputPolygon.Colors = System.Array.ConvertAll(vertices, v => new Color(v.x, v.y, 0, 1));
		// Runs only after the source, base name and polygon, with its vertices and colours, are
		// all set.
		generator.GenerateSpriteEdges();
		return generator;
	}

	[Theory, InlineData(false), InlineData(true)]
	public void LargeSquareOfEitherWindingGetsCornersAndStrips(bool counterClockwise)
	{
		// With y up this order is clockwise; the reversed order must give exactly the same
		// sprites.
		Vector3[] square = { V(-5, 5), V(5, 5), V(5, -5), V(-5, -5) };
		if (counterClockwise)
			System.Array.Reverse(square);
		o2dSpriteEdgeGenerator generator = Generate(square);

		// Corner boxes are unit squares centred on the vertices, and each strip fills the gap
		// between two boxes, e.g. the top strip runs from x = -4.5 to 4.5 and from y = 4.5 to 5.5.
		Vector3[][] expected = {
			Box(-5, 5), Box(5, 5), Box(5, -5), Box(-5, -5),
			new[] { V(-4.5f, 4.5f), V(-4.5f, 5.5f), V(4.5f, 4.5f), V(4.5f, 5.5f) },
			new[] { V(5.5f, -4.5f), V(4.5f, -4.5f), V(5.5f, 4.5f), V(4.5f, 4.5f) },
			new[] { V(-4.5f, -5.5f), V(-4.5f, -4.5f), V(4.5f, -5.5f), V(4.5f, -4.5f) },
			new[] { V(-4.5f, -4.5f), V(-5.5f, -4.5f), V(-4.5f, 4.5f), V(-5.5f, 4.5f) } };
		for (int i = 0; i < names.Length; i++) {
			Assert.Equal("DeformableSprites", GameObject.Find("g" + names[i]).transform.parent.name);
			Near(expected[i], Points(names[i]));
		}
		// Generate coloured the vertex at (-5, 5) with that position, and the test expects this
		// colour on the top-left corner's first point.
		Assert.Equal(new Color(-5, 5, 0, 1), MeshOf("tlcv").colors[0]);
		// The left strip's texture has its left side (u = 0) outside
		Assert.Equal(new[] { U(1, 0), U(0, 0), U(1, 1), U(0, 1) }, MeshOf("l").uv);

		// A second run with the first run's objects still present must produce an object named
		// DeformableSprites0.
		generator.GenerateSpriteEdges();
		Assert.NotNull(GameObject.Find("DeformableSprites0"));
	}

	[Fact]
	public void CloseCornersOfASmallSquareMergeWithoutStrips()
	{
		Generate(V(-1, 1), V(1, 1), V(1, -1), V(-1, -1));

		foreach (string strip in new[] { "t", "r", "b", "l" })
			Assert.Null(GameObject.Find("g" + strip));
		Vector3[] tl = Points("tlcv"), tr = Points("trcv"), br = Points("brcv"), bl = Points("blcv");
		// Neighbours share their facing points, half way between the unmerged ones
		Near(new[] { tr[0], tr[1], br[1], br[3], bl[2], bl[3], tl[0], tl[2] },
			new[] { tl[2], tl[3], tr[0], tr[2], br[0], br[1], bl[1], bl[3] });
		// The outer points of the merged corners lie on the axes, 1.5 from the centre.
		Near(new[] { V(-1.5f, 0), V(0, 1.5f), V(1.5f, 0), V(0, -1.5f) }, new[] { tl[0], tl[3], tr[2], br[0] });
	}

	[Fact]
	public void InsertedCornersGiveTheSameSpritesFromEitherStart()
	{
		// A clockwise house: its bends at (0, 3) and (4, 3) are too shallow for corners; one is inserted at (0, 3)
		Generate(V(0, 0), V(0, 3), V(2, 6), V(4, 3), V(4, 0));
		Vector3[][] first = System.Array.ConvertAll(names, Points);
		EngineLoop.Clear();
		// The same polygon starting at (0, 3); all eight sprites must exist again and match the
		// first run point for point.
		Generate(V(0, 3), V(2, 6), V(4, 3), V(4, 0), V(0, 0));

		for (int i = 0; i < names.Length; i++) {
			Assert.True(GameObject.Find("g" + names[i]) != null, names[i] + " is missing");
			Near(first[i], Points(names[i]));
		}
	}

	[Fact]
	public void InsertedCornerGoesToTheOutwardBendBeforeAnInwardOne()
	{
		// Clockwise; between the corners at (0, 0) and the top, the left side bends 20 degrees
		// outward at (0, 4), then 10 degrees back at (1.37, 7.76)
		Generate(V(0, 0), V(0, 4), V(1.368f, 7.759f), V(2.063f, 11.698f), V(6, 0));

		Vector3[] corner = Points("tlcv");
		// The average of the four points is the corner box's centre, and it must lie within 1 unit
		// of (0, 4).
		Vector3 middle = (corner[0] + corner[1] + corner[2] + corner[3]) / 4;
		Assert.True((middle - V(0, 4)).magnitude < 1, "tlcv at " + middle);
	}

	static o2dtkBatchedDeformableSprite Sprite(int spriteId, params Vector3[] positions)
	{
		var sprite = new o2dtkBatchedDeformableSprite { spriteId = spriteId, positions = positions };
		sprite.colors = new Color[positions.Length];
		for (int i = 0; i < positions.Length; i++)
			sprite.colors[i] = new Color(1, 0.5f, 0, 0.5f);
		// Positions come in pairs, so n positions make n / 2 - 1 quads; for example, 6 positions
		// give 2 quads.
		sprite.reversedTriangulationQuad = new bool[positions.Length / 2 - 1];
		return sprite;
	}

	[Fact]
	public void BatcherBuildsOneMeshInDrawOrder()
	{
		Material opaque = new Material(), transparent = new Material { renderQueue = 3000 };
		var collection = new GameObject("c").AddComponent<tk2dSpriteCollectionData>();
		collection.premultipliedAlpha = true;
		collection.spriteDefinitions = new[] {
			new tk2dSpriteDefinition { uvs = uvs, materialInst = opaque },
			new tk2dSpriteDefinition { uvs = uvs, materialInst = transparent } };
		o2dtkBatchedDeformableSprite[] sprites = {
			Sprite(0, V(0, 0), V(0, 1), V(1, 0), V(1, 1)),
			Sprite(1, V(0, 0), V(0, 1), V(1, 0), V(1, 1), V(4, 0), V(4, 1)),
			Sprite(0, V(0, 0), V(0, 1), V(1, 0), V(1, 1)),
			new o2dtkBatchedDeformableSprite { parentId = 0 } };
		// Sprite 1 points at sprite 2. Its second quad is flipped, which gives 10, 11, 12 and 11,
		// 13, 12 instead of the pattern 8, 9, 11, 8, 11, 10.
		sprites[1].parentId = 2;
		sprites[1].reversedTriangulationQuad[1] = true;
		sprites[2].position = V(10, 0);
		sprites[2].rotation = Quaternion.Euler(0, 0, 90);
		sprites[2].localScale = new Vector3(2, 1, 1);

		var batcher = new GameObject("b").AddComponent<o2dtkDeformableSpriteBatcher>();
		batcher.spriteCollection = collection;
		batcher.batchedSprites = sprites;
		batcher.Build();

		// After the build the order is 2, 0, 1, 3, and parent ids follow the moves: sprite 1's
		// parent 2 is now at index 0, and sprite 3's parent 0 is now at index 1.
		Assert.Equal(new[] { sprites[2], sprites[0], sprites[1], sprites[3] }, batcher.batchedSprites);
		Assert.Equal(0, sprites[1].parentId);
		Assert.Equal(1, sprites[3].parentId);
		Mesh mesh = batcher.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(new[] { opaque, transparent }, batcher.renderer.sharedMaterials);
		// Submesh 0 holds the two opaque quads at vertices 0 to 7, and submesh 1 holds the
		// six-point strip at vertices 8 to 13.
		Assert.Equal(new[] { 0, 1, 3, 0, 3, 2, 4, 5, 7, 4, 7, 6 }, mesh.GetTriangles(0));
		Assert.Equal(new[] { 8, 9, 11, 8, 11, 10, 10, 11, 12, 11, 13, 12 }, mesh.GetTriangles(1));
		// The inner pair of the strip lies a quarter of the way along it
		Assert.Equal(new[] { U(0.25f, 0), U(0.25f, 1) }, new[] { mesh.uv[10], mesh.uv[11] });
		// With premultiplied alpha, the colour (1, 0.5, 0, 0.5) has its rgb scaled by 0.5.
		Assert.Equal(new Color(0.5f, 0.25f, 0, 0.5f), mesh.colors[13]);
		// (1, 0) scaled by 2, turned a quarter and moved by (10, 0)
		Near(new[] { V(10, 2) }, new[] { mesh.vertices[2] });
	}

	[Fact]
	public void PrototypeTakesItsCornersOnceAndHides()
	{
		var prototype = new GameObject("p").AddComponent<o2dSpritePrototype>();
		// The vertices are out of order, with uvs that match each one.
		var mesh = new Mesh { vertices = new[] { V(1, 1), V(-1, -1), V(1, -1), V(-1, 1) } };
		mesh.uv = new[] { U(1, 1), U(0, 0), U(1, 0), U(0, 1) };
		prototype.GetComponent<MeshFilter>().sharedMesh = mesh;
		var material = new Material();
		prototype.renderer.sharedMaterial = material;

		prototype.Initialize();
		// The uv and material are changed between the two calls, and the assertions require that
		// the first call's values are kept.
		mesh.uv = new Vector2[4];
		prototype.renderer.sharedMaterial = new Material();
		prototype.Initialize();

		// The corners come back in the order bottom-left, top-left, bottom-right, top-right, which
		// is the same order Box uses.
		Assert.Equal(new[] { U(0, 0), U(0, 1), U(1, 0), U(1, 1) }, prototype.uvCorners);
		Assert.Same(material, prototype.sharedMaterial);
		Assert.False(prototype.renderer.enabled);
	}
}
