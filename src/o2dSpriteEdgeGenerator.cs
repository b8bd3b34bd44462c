using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Organic2D/Sprite Edge Generator")]
public partial class o2dSpriteEdgeGenerator : MonoBehaviour
{
	private class Node
	{
		public Vector3 localPosition;
		public Vector3[] localPoints = new Vector3[4];
		public Vector3 vectorNext = Vector3.right;
		public Vector3 vectorLast = Vector3.left;
		public CornerType cornerType;
		public float angle;
		public float distanceToNextNode;
		public float distanceToNextCorner;
		public bool shouldLinkToNextCorner = true;
	}

	private enum CornerType
	{
		None,
		Tlcc,			// top left concave
		Trcc,			// top right concave
		Tlcv,			// top left convex
		Trcv,			// top right convex
		Blcc,			// bottom left concave
		Brcc,			// bottom right concave
		Blcv,			// bottom left convex
		Brcv,			// bottom right convex
	}

	public o2dDeformablePolygon inputPolygon;
	public tk2dSpriteCollectionData spriteSource;
	public string spritesBaseName;
	public float outwardOffset;
	public float worldZOfSprites;
	public float spriteSize = 1.0f;
	
	// This is the distance from the corner we want to extend our
	// link of between a corner and one of its neighbors
	public float minimumEdgeLengthFactor = 1.25f;
	
	private static bool IsConvex(CornerType cornerType)
	{
		return (cornerType == CornerType.Tlcv
			|| cornerType == CornerType.Trcv
			|| cornerType == CornerType.Blcv
			|| cornerType == CornerType.Brcv);
	}
	
	private static bool IsConvex(Node node)
	{
		return (node.angle > 180.0f);
	}

	/// <summary>
	/// Only the component's Update and LateUpdate are switched off; GenerateSpriteEdges is called
	/// explicitly and still runs while disabled.
	/// </summary>
	private void Start()
	{
		// We don't need Unity calling Update/LateUpdate
		enabled = false;
	}

	/// <summary>
	/// Steps in order: classify vertices into corner types, add any missing corners, fit four quad
	/// points per corner, merge corners that sit too close together, then spawn one corner sprite
	/// per corner plus one stretched edge sprite for each long enough gap.
	/// </summary>
	public void GenerateSpriteEdges()
	{
		//
		// Main calculations
		//
		Vector3[] vertices = inputPolygon.Vertices;
		
		Color[] colors = inputPolygon.Colors;
		
		Transform polygonTransform = inputPolygon.transform;

		Node[] nodes = new Node[vertices.Length];

		for (int i = 0; i < nodes.Length; ++i)
		{
			nodes[i] = new Node();
			nodes[i].localPosition = vertices[i];
		}
		
		// Detect the direction of the verts (must be same/consistent)
		if (inputPolygon.CounterClockwise)
		{
			Array.Reverse(nodes);
			// The colours follow their vertices; the polygon's own array stays as it is.
			colors = (Color[])colors.Clone();
			Array.Reverse(colors);
		}

		// find out whether the node is concave or convex and the length to the next node
		for (var i = 0; i < nodes.Length; ++i)
		{
			Node node = nodes[i];

			// vector to next node
			var vectorNextNode = (i == nodes.Length - 1 ? nodes[0].localPosition : nodes[i + 1].localPosition) - node.localPosition;
			
			node.distanceToNextNode = vectorNextNode.magnitude;
			
			node.vectorNext = vectorNextNode.normalized;
			
			// vector to last node
			var vectorLastNode = (i == 0 ? nodes[nodes.Length - 1].localPosition : nodes[i - 1].localPosition) - node.localPosition;
			node.vectorLast = vectorLastNode.normalized;

			// This is the signed angle from the next edge to the previous one, in 0..360. Values
			// above 180 count as convex when IsConvex(Node) is used.
			float angle = AngleBetweenVectors(new Vector2(node.vectorNext.x, node.vectorNext.y), new Vector2(node.vectorLast.x, node.vectorLast.y));
			
			node.angle = angle;

			// Angles between 135 and 225 are nearly straight, so the node stays CornerType.None
			// and becomes part of an edge sprite.
			if (angle < 135.0f || angle > 225.0f) {
				// The direction of the next edge, measured from up and split into four 90-degree
				// sectors, picks which side the corner faces.
				float nextEdgeAngle = AngleBetweenVectors(Vector2.up, node.vectorNext);
				if (nextEdgeAngle >= 315.0f || nextEdgeAngle < 45.0f) {
					if (angle < 135.0f)
						node.cornerType = CornerType.Tlcc;
					else
						node.cornerType = CornerType.Blcv;
				} else if (nextEdgeAngle >= 45.0f && nextEdgeAngle < 135.0f) {
					if (angle < 135.0f)
						node.cornerType = CornerType.Blcc;
					else
						node.cornerType = CornerType.Brcv;
				} else if (nextEdgeAngle >= 135.0f && nextEdgeAngle < 225.0f) {
					if (angle < 135.0f)
						node.cornerType = CornerType.Brcc;
					else
						node.cornerType = CornerType.Trcv;
				} else {
					if (angle < 135.0f)
						node.cornerType = CornerType.Trcc;
					else
						node.cornerType = CornerType.Tlcv;
				}
			}
		}
		
		// This is the half-diagonal of a square sprite: (s/2 + o) * sqrt 2. For spriteSize 1 and
		// outwardOffset 0.1, that is 0.6 * 1.414 = 0.849.
		float outerNodeDistance = spriteSize / 2.0f + outwardOffset;
		outerNodeDistance *= outerNodeDistance;
		outerNodeDistance = Mathf.Sqrt(2.0f *  outerNodeDistance);
		// Squaring and then taking the root drops the sign. When outwardOffset exceeds
		// spriteSize/2, the result is still positive: s = 1, o = 0.7 gives 0.2 * 1.414 = 0.283.
		float innerNodeDistance = spriteSize / 2.0f - outwardOffset;
		innerNodeDistance *= innerNodeDistance;
		innerNodeDistance = Mathf.Sqrt(2.0f *  innerNodeDistance);
		
		// figure out which corners to connect to with links per node
		for (var i = 0; i < nodes.Length; ++i)
		{
			Node node = nodes[i];
			if (node.cornerType == CornerType.None)
				continue;
			
			// find out where the next node with a corner is
			int nextCornerIndex = i;
			do {
				nextCornerIndex = (nextCornerIndex + 1) % nodes.Length;
			} while (nodes[nextCornerIndex].cornerType == CornerType.None && nextCornerIndex != i);
			
			// if there is no other corner skip this node
			if (nextCornerIndex == i)
				continue;
			
			// calc how many inner nodes exist between the corners
			int numOfInnerNodes = nextCornerIndex - i - 1;

			// This handles wrap-around. For 10 nodes, i = 8 and next = 2 gives 2 - 8 - 1 + 10 = 3
			// inner nodes: 9, 0 and 1.
			if (nextCornerIndex < i)
				numOfInnerNodes += nodes.Length;

			CornerType nextCorner = nodes[nextCornerIndex].cornerType;
			
			// set the flag shouldLinkToNextCorner to false/true depending on what the next and current node are
			if (node.cornerType == CornerType.Blcc || node.cornerType == CornerType.Brcv) {
				if (nextCorner == CornerType.Blcv || nextCorner == CornerType.Brcc) {
					node.shouldLinkToNextCorner = true;
				} else if (nextCorner == CornerType.Tlcv || nextCorner == CornerType.Blcc) {
					node.shouldLinkToNextCorner = true;
					if (numOfInnerNodes > 0)
						InsertCornerAtSmallestAngleInnerNode(i, nextCornerIndex, nodes, CornerType.Blcv);
				} else if (nextCorner == CornerType.Brcv || nextCorner == CornerType.Trcc) {
					node.shouldLinkToNextCorner = true;
					if (numOfInnerNodes > 0)
						InsertCornerAtSmallestAngleInnerNode(i, nextCornerIndex, nodes, CornerType.Brcc);
				} else
					node.shouldLinkToNextCorner = false; // shouldn't reach here since it cant happen theoretically
			} else if (node.cornerType == CornerType.Blcv || node.cornerType == CornerType.Tlcc) {
				if (nextCorner == CornerType.Tlcv || nextCorner == CornerType.Blcc) {
					node.shouldLinkToNextCorner = true;
				} else if (nextCorner == CornerType.Trcv || nextCorner == CornerType.Tlcc) {
					node.shouldLinkToNextCorner = true;
					if (numOfInnerNodes > 0)
						InsertCornerAtSmallestAngleInnerNode(i, nextCornerIndex, nodes, CornerType.Tlcv);
				} else if (nextCorner == CornerType.Blcv || nextCorner == CornerType.Brcc) {
					node.shouldLinkToNextCorner = true;
					if (numOfInnerNodes > 0)
						InsertCornerAtSmallestAngleInnerNode(i, nextCornerIndex, nodes, CornerType.Blcc);
				} else
					node.shouldLinkToNextCorner = false;
			} else if (node.cornerType == CornerType.Tlcv || node.cornerType == CornerType.Trcc) {
				if (nextCorner == CornerType.Trcv || nextCorner == CornerType.Tlcc) {
					node.shouldLinkToNextCorner = true;
				} else if (nextCorner == CornerType.Brcv || nextCorner == CornerType.Trcc) {
					node.shouldLinkToNextCorner = true;
					if (numOfInnerNodes > 0)
						InsertCornerAtSmallestAngleInnerNode(i, nextCornerIndex, nodes, CornerType.Trcv);
				} else if (nextCorner == CornerType.Tlcv || nextCorner == CornerType.Blcc) {
					node.shouldLinkToNextCorner = true;
					if (numOfInnerNodes > 0)
						InsertCornerAtSmallestAngleInnerNode(i, nextCornerIndex, nodes, CornerType.Tlcc);					
				} else
					node.shouldLinkToNextCorner = false;
			} else {
				if (nextCorner == CornerType.Brcv || nextCorner == CornerType.Trcc) {
					node.shouldLinkToNextCorner = true;
				} else if (nextCorner == CornerType.Blcv || nextCorner == CornerType.Brcc) {
					node.shouldLinkToNextCorner = true;
					if (numOfInnerNodes > 0)
						InsertCornerAtSmallestAngleInnerNode(i, nextCornerIndex, nodes, CornerType.Brcv);
				} else if (nextCorner == CornerType.Trcv || nextCorner == CornerType.Tlcc) {
					node.shouldLinkToNextCorner = true;
					if (numOfInnerNodes > 0)
						InsertCornerAtSmallestAngleInnerNode(i, nextCornerIndex, nodes, CornerType.Trcc);
				} else
					node.shouldLinkToNextCorner = false;
			}
				
			SetInitialDesiredCornerVertexPositions(node, outerNodeDistance, innerNodeDistance);
		}
		
		// recalculate the positions of the first corner node
		for (int i = 0; i < nodes.Length; ++i)
		{
			if (nodes[i].cornerType != CornerType.None) {
				SetInitialDesiredCornerVertexPositions(nodes[i], outerNodeDistance, innerNodeDistance);
				break;
			}
		}
		
		// This carries over between loop iterations. It marks which quad points of the current
		// corner were already shared with the previous corner, so they are copied unchanged
		// instead of being averaged a second time.
		bool[] lockCurrentCornerToOthers = new bool[4];
		
		//
		// Modify the original points to fit in-between corners
		//

		// iterate through nodes connecting links between neighboring corners..
		for (int i = 0; i < nodes.Length; ++i) {
			Node node = nodes[i];

			// skip if this node does not have a corner
			if (node.cornerType == CornerType.None)
				continue;
			
			// find next corner node
			int nextCornerIndex = i;
			do {
				// This sums edge lengths up to the next corner, so the result is the path length
				// along the outline, not the straight-line distance.
				// It is summed here, once every corner is inserted, up to the corner that now follows.
				node.distanceToNextCorner += nodes[nextCornerIndex].distanceToNextNode;
				nextCornerIndex = (nextCornerIndex + 1) % nodes.Length;
			} while (nodes[nextCornerIndex].cornerType == CornerType.None && nextCornerIndex != i);
			
			// if there is no other corner skip this node
			if (nextCornerIndex == i)
				continue;
			
			// check if the link should be activated
			if (node.shouldLinkToNextCorner
				&& node.distanceToNextCorner <= minimumEdgeLengthFactor + spriteSize) {
				if (node.cornerType == CornerType.Blcc
					|| node.cornerType == CornerType.Brcv)
				{
					if (!lockCurrentCornerToOthers[0])
						node.localPoints[0] = Vector3.Lerp(node.localPoints[0], nodes[nextCornerIndex].localPoints[2], 0.5f);
					nodes[nextCornerIndex].localPoints[2] = node.localPoints[0];

					if (!lockCurrentCornerToOthers[1])
						node.localPoints[1] = Vector3.Lerp(node.localPoints[1], nodes[nextCornerIndex].localPoints[3], 0.5f);
					nodes[nextCornerIndex].localPoints[3] = node.localPoints[1];

					lockCurrentCornerToOthers[0] = false;
					lockCurrentCornerToOthers[1] = false;
					lockCurrentCornerToOthers[2] = true;
					lockCurrentCornerToOthers[3] = true;
				}
				else if (node.cornerType == CornerType.Blcv
					|| node.cornerType == CornerType.Tlcc)
				{
					if (!lockCurrentCornerToOthers[1])
						node.localPoints[1] = Vector3.Lerp(node.localPoints[1], nodes[nextCornerIndex].localPoints[0], 0.5f);
					nodes[nextCornerIndex].localPoints[0] = node.localPoints[1];

					if (!lockCurrentCornerToOthers[3])
						node.localPoints[3] = Vector3.Lerp(node.localPoints[3], nodes[nextCornerIndex].localPoints[2], 0.5f);
					nodes[nextCornerIndex].localPoints[2] = node.localPoints[3];

					lockCurrentCornerToOthers[0] = true;
					lockCurrentCornerToOthers[1] = false;
					lockCurrentCornerToOthers[2] = true;
					lockCurrentCornerToOthers[3] = false;
				}
				else if (node.cornerType == CornerType.Tlcv
					|| node.cornerType == CornerType.Trcc)
				{
					if (!lockCurrentCornerToOthers[2])
						node.localPoints[2] = Vector3.Lerp(node.localPoints[2], nodes[nextCornerIndex].localPoints[0], 0.5f);
					nodes[nextCornerIndex].localPoints[0] = node.localPoints[2];

					if (!lockCurrentCornerToOthers[3])
						node.localPoints[3] = Vector3.Lerp(node.localPoints[3], nodes[nextCornerIndex].localPoints[1], 0.5f);
					nodes[nextCornerIndex].localPoints[1] = node.localPoints[3];

					lockCurrentCornerToOthers[0] = true;
					lockCurrentCornerToOthers[1] = true;
					lockCurrentCornerToOthers[2] = false;
					lockCurrentCornerToOthers[3] = false;
				}
				else
				{
					if (!lockCurrentCornerToOthers[0])
						node.localPoints[0] = Vector3.Lerp(node.localPoints[0], nodes[nextCornerIndex].localPoints[1], 0.5f);
					nodes[nextCornerIndex].localPoints[1] = node.localPoints[0];

					if (!lockCurrentCornerToOthers[2])
						node.localPoints[2] = Vector3.Lerp(node.localPoints[2], nodes[nextCornerIndex].localPoints[3], 0.5f);
					nodes[nextCornerIndex].localPoints[3] = node.localPoints[2];

					lockCurrentCornerToOthers[0] = false;
					lockCurrentCornerToOthers[1] = true;
					lockCurrentCornerToOthers[2] = false;
					lockCurrentCornerToOthers[3] = true;
				}
			} else {
				// Without a merge, the next corner starts with no locked points.
				lockCurrentCornerToOthers[0] = false;
				lockCurrentCornerToOthers[1] = false;
				lockCurrentCornerToOthers[2] = false;
				lockCurrentCornerToOthers[3] = false;
			}
		}
		
		//
		// Create the sprites!
		//
		string tName = spritesBaseName + "t";
		string bName = spritesBaseName + "b";
		string lName = spritesBaseName + "l";
		string rName = spritesBaseName + "r";
		
		string tlccName = spritesBaseName + "tlcc";
		string trccName = spritesBaseName + "trcc";
		string tlcvName = spritesBaseName + "tlcv";
		string trcvName = spritesBaseName + "trcv";
		
		string blccName = spritesBaseName + "blcc";
		string brccName = spritesBaseName + "brcc";
		string blcvName = spritesBaseName + "blcv";
		string brcvName = spritesBaseName + "brcv";
		
		string deformableSpritesName = "DeformableSprites";
		string goName = deformableSpritesName;
		int increment = 0;
		// The root name is made unique: DeformableSprites, then DeformableSprites0,
		// DeformableSprites1, and so on. Each run therefore adds a new root instead of reusing an
		// old one.
		while (GameObject.Find (goName) != null) {
			goName = deformableSpritesName + increment;
			increment++;
		}
		// add an empty GO to be root of all deformable sprites
		GameObject rootGO = new GameObject(goName);
		rootGO.transform.position = polygonTransform.position;
		rootGO.transform.localRotation = Quaternion.identity;
		rootGO.transform.localScale = Vector3.one;

		List<Vector3> vertices_new = new List<Vector3>(8);
		List<Node> innerNodes = new List<Node>(4);
		
		// Here the distances are plain offsets along the vertex bisector, not diagonals.
		// innerNodeDistance keeps its sign, so it can be negative.
		outerNodeDistance = spriteSize / 2.0f + outwardOffset;
		innerNodeDistance = spriteSize / 2.0f - outwardOffset;
		// make decisions if processed nodes should be sprites or not.
		for (var i = 0; i < nodes.Length; ++i)
		{
			vertices_new.Clear();
			innerNodes.Clear();
			Node node = nodes[i];
			if (node.cornerType == CornerType.None)
				continue;
			
			// populate innerNodes
			int nextCornerIndex = i;
			do {
				nextCornerIndex = (nextCornerIndex + 1) % nodes.Length;
				innerNodes.Add(nodes[nextCornerIndex]);
			} while (nodes[nextCornerIndex].cornerType == CornerType.None && nextCornerIndex != i);
			// The walk ends on the next corner, or on this node when it is the only corner. The
			// last entry is removed so only the non-corner nodes in between remain.
			innerNodes.RemoveAt(innerNodes.Count - 1);
			
			string cornerNameToUse = string.Empty;
			bool flipIt = false;

			// corners
			switch (node.cornerType)
			{
			case CornerType.Tlcc:
				cornerNameToUse = tlccName;
				flipIt = true;
				break;
			case CornerType.Trcc:
				cornerNameToUse = trccName;
				break;
			case CornerType.Tlcv:
				cornerNameToUse = tlcvName;
				flipIt = true;
				break;
			case CornerType.Trcv:
				cornerNameToUse = trcvName;
				break;
			case CornerType.Blcc:
				cornerNameToUse = blccName;
				break;
			case CornerType.Brcc:
				cornerNameToUse = brccName;
				flipIt = true;
				break;
			case CornerType.Blcv:
				cornerNameToUse = blcvName;
				break;
			case CornerType.Brcv:
				cornerNameToUse = brcvName;
				flipIt = true;
				break;
			}

			// instantiate the corner
			o2dtkDeformableSprite deformableSprite = o2dtkDeformableSprite.CreateDeformableSprite(
				spriteSource,
				cornerNameToUse,
				node.localPoints,
				colors[i],		// put vertex color
				flipIt,
				false);
			deformableSprite.transform.parent = rootGO.transform;
			deformableSprite.transform.localPosition = new Vector3(0, 0, worldZOfSprites);
			
			// create the in between sprites
			if (node.shouldLinkToNextCorner
				&& node.distanceToNextCorner > minimumEdgeLengthFactor + spriteSize) {
				bool horizontalPairs = false;
				if (node.cornerType == CornerType.Blcc
					|| node.cornerType == CornerType.Brcv) {
					cornerNameToUse = bName;
					// add points on the side of the node with a corner
					vertices_new.Add(node.localPoints[1]);
					vertices_new.Add(node.localPoints[0]);
					
					// add points per each node between corners
					foreach (var innerNode in innerNodes)
					{
						Vector3 dirOut = Vector3.Lerp(innerNode.vectorLast, innerNode.vectorNext, 0.5f).normalized;
						
						// The bisector of the two edge vectors points to the inside of the angle.
						// For convex nodes it is flipped so inner and outer stay on consistent
						// sides of the outline.
						if (IsConvex(innerNode))
							dirOut *= -1.0f;					
						
						// Each inner node adds an inner/outer pair. The edge strip is the two
						// points at the current corner, one pair per inner node, then two points
						// at the next corner.
						vertices_new.Add(dirOut * -innerNodeDistance + innerNode.localPosition);
						vertices_new.Add(dirOut * outerNodeDistance + innerNode.localPosition);
					}
					
					// add points on the side of the node with a corner
					vertices_new.Add(nodes[nextCornerIndex].localPoints[3]);
					vertices_new.Add(nodes[nextCornerIndex].localPoints[2]);
					// Bottom and right strips are reversed so their point order matches the
					// orientation the sprite expects.
					vertices_new.Reverse();
				}
				else if (node.cornerType == CornerType.Blcv
					|| node.cornerType == CornerType.Tlcc) {
					horizontalPairs = true;
					cornerNameToUse = lName;
					// add points on the side of the node with a corner
					vertices_new.Add(node.localPoints[3]);
					vertices_new.Add(node.localPoints[1]);
					
					// add points per each node between corners
					foreach (var innerNode in innerNodes)
					{
						Vector3 dirOut = Vector3.Lerp(innerNode.vectorLast, innerNode.vectorNext, 0.5f).normalized;
	
						if (IsConvex(innerNode))
							dirOut *= -1.0f;					
						
						vertices_new.Add(dirOut * -innerNodeDistance + innerNode.localPosition);
						vertices_new.Add(dirOut * outerNodeDistance + innerNode.localPosition);
					}
					
					// add points on the side of the node with a corner
					vertices_new.Add(nodes[nextCornerIndex].localPoints[2]);
					vertices_new.Add(nodes[nextCornerIndex].localPoints[0]);
				}
				else if (node.cornerType == CornerType.Tlcv
					|| node.cornerType == CornerType.Trcc) {
					cornerNameToUse = tName;
					// add points on the side of the node with a corner
					vertices_new.Add(node.localPoints[2]);
					vertices_new.Add(node.localPoints[3]);
					
					// add points per each node between corners
					foreach (var innerNode in innerNodes)
					{
						Vector3 dirOut = Vector3.Lerp(innerNode.vectorLast, innerNode.vectorNext, 0.5f).normalized;
	
						if (IsConvex(innerNode))
							dirOut *= -1.0f;					
						
						vertices_new.Add(dirOut * -innerNodeDistance + innerNode.localPosition);
						vertices_new.Add(dirOut * outerNodeDistance + innerNode.localPosition);
					}
					
					// add points on the side of the node with a corner
					vertices_new.Add(nodes[nextCornerIndex].localPoints[0]);
					vertices_new.Add(nodes[nextCornerIndex].localPoints[1]);
				}
				else
				{
					cornerNameToUse = rName;
					horizontalPairs = true;
					// add points on the side of the node with a corner
					vertices_new.Add(node.localPoints[0]);
					vertices_new.Add(node.localPoints[2]);
					
					// add points per each node between corners
					foreach (var innerNode in innerNodes)
					{
						Vector3 dirOut = Vector3.Lerp(innerNode.vectorLast, innerNode.vectorNext, 0.5f).normalized;

						if (IsConvex(innerNode))
							dirOut *= -1.0f;					
						
						vertices_new.Add(dirOut * -innerNodeDistance + innerNode.localPosition);
						vertices_new.Add(dirOut * outerNodeDistance + innerNode.localPosition);				
					}
					
					// add points on the side of the node with a corner
					vertices_new.Add(nodes[nextCornerIndex].localPoints[1]);
					vertices_new.Add(nodes[nextCornerIndex].localPoints[3]);
					vertices_new.Reverse();
				}	
				
				// create deformable sprite with original points
				deformableSprite = o2dtkDeformableSprite.CreateDeformableSprite(
					spriteSource,
					cornerNameToUse,
					vertices_new.ToArray(),
					colors[i],		// put vertex color
					false,
					horizontalPairs);
				
				deformableSprite.transform.parent = rootGO.transform;
				deformableSprite.transform.localPosition = new Vector3(0, 0, worldZOfSprites);
			}
			
		}
	}

	/// <summary>
	/// This returns the angle from fromVector2 to toVector2 in 0..360. For example, up to right
	/// gives an unsigned angle of 90, cross z = -1, and so a result of 270.
	/// </summary>
	private float AngleBetweenVectors(Vector2 fromVector2, Vector2 toVector2) {
		var angle = Vector2.Angle(fromVector2, toVector2);
		var cross = Vector3.Cross(fromVector2, toVector2);
		if (cross.z < 0)
			angle = 360.0f - angle;
		return angle;
	}

	/// <summary>
	/// This picks one node strictly between after and before to become a corner. If no angle falls
	/// below the starting minimum of 180, the first inner node is used. The caller only calls it
	/// when at least one inner node exists.
	/// </summary>
	private void InsertCornerAtSmallestAngleInnerNode(int after, int before, Node[] nodes, CornerType typeToInsert) {
		int j = (after + 1) % nodes.Length;
		float minAngle = 180.0f;
		for (int k = (after + 1) % nodes.Length; k != before; k = (k + 1) % nodes.Length) {
			float angle = nodes[k].angle;
			// remap angle from 181, 360 -> 0, 180
			if (angle > 180.0f)
				angle -= 180.0f;
			if (angle < minAngle) {
				minAngle = angle;
				j = k;
			}
		}
		nodes[j].cornerType = typeToInsert;
		nodes[j].shouldLinkToNextCorner = true;
	}
	
	/// <summary>
	/// This fills the quad points of a corner: offset is the inner or outer point along the
	/// bisector, desired1 and desired2 lie one spriteSize along each edge, and desired is the
	/// fourth point of the square. Which slot each point takes depends on the corner type.
	/// </summary>
	private void SetInitialDesiredCornerVertexPositions(Node node, float outerNodeDistance, float innerNodeDistance) {
		Vector3 offset = Vector3.Lerp(node.vectorLast, node.vectorNext, 0.5f).normalized;
		
		if (IsConvex(node.cornerType))
			offset *= -outerNodeDistance;
		else
			offset *= -innerNodeDistance;

		// correct the offset by adding the current positions
		// offset after this is in object space coords
		offset += node.localPosition;

		Vector3 desired1 = node.vectorNext * spriteSize + offset;
		Vector3 desired2 = node.vectorLast * spriteSize + offset;

		Vector3 desired;
		
		// Perpendiculars to the two edge directions through desired1 and desired2 cross at the
		// corner of the quad opposite offset.
		LineEquation2.IntersectNormalsOfLines(desired1, offset, desired2, offset, out desired);
		
		// Pre-calculate what the corners order should be so we can alleviate the need of doing complex
		// calculations later on.
		if (node.cornerType == CornerType.Tlcc || node.cornerType == CornerType.Brcv) {
			node.localPoints[2] = offset;
			node.localPoints[1] = desired;
		} else if (node.cornerType == CornerType.Trcc || node.cornerType == CornerType.Blcv) {
			node.localPoints[0] = offset;
			node.localPoints[3] = desired;
		} else if (node.cornerType == CornerType.Blcc || node.cornerType == CornerType.Trcv) {
			node.localPoints[3] = offset;
			node.localPoints[0] = desired;
		} else {
			node.localPoints[1] = offset;
			node.localPoints[2] = desired;
		}
		if (node.cornerType == CornerType.Tlcc || node.cornerType == CornerType.Tlcv) {
			node.localPoints[3] = desired1;
			node.localPoints[0] = desired2;
		} else if (node.cornerType == CornerType.Trcc || node.cornerType == CornerType.Trcv) {
			node.localPoints[2] = desired1;
			node.localPoints[1] = desired2;
		} else if (node.cornerType == CornerType.Blcc || node.cornerType == CornerType.Blcv) {
			node.localPoints[1] = desired1;
			node.localPoints[2] = desired2;
		} else {
			node.localPoints[0] = desired1;
			node.localPoints[3] = desired2;
		}
	}
	
	// Line equation (Ax + By = C)
	// a => A, b => B and c => C
	private partial struct LineEquation2
	{
		public float a, b, c;

		public LineEquation2(Vector3 point1, Vector3 point2)
		{
			a = point2.y - point1.y;
			b = point1.x - point2.x;
			c = a * point1.x + b * point1.y;
		}
		
		public LineEquation2(float a, float b, float c)
		{
			this.a = a;
			this.b = b;
			this.c = c;
		}

		// Depending on the sign of the numbers
		// the rotation direction is different than expected

		public LineEquation2 Rotate90(Vector3 rotationPoint)
		{
			// This changes this struct itself and returns a copy of it. Callers holding the
			// original see the rotation too.
			float temp = a;
			a = -b;
			b = temp;
			c = a * rotationPoint.x + b * rotationPoint.y;
			
			return this;
		}
		
		// modifying this function so it does the exact same kind of calcs as draw instersections
		// doing this so i dont get errors in direction of normals when intersecting to find perp points
		public static bool IntersectNormalsOfLines
		(Vector3 pointOfNormal1, Vector3 pointOther1,
		Vector3 pointOfNormal2, Vector3 pointOther2,
		out Vector3 intersectionPoint)
		{
			// The direction from pointOfNormal to pointOther is used as the line's normal, giving
			// the line perpendicular to that direction through pointOfNormal.
			Vector3 d = pointOther1 - pointOfNormal1;			
			float a = d.x;
			float b = d.y;
			float c = a * pointOfNormal1.x + b * pointOfNormal1.y;
			
			d = pointOther2 - pointOfNormal2;			
			float e = d.x;
			float f = d.y;
			float g = e * pointOfNormal2.x + f * pointOfNormal2.y;
			
			return Intersect(new LineEquation2(a, b, c), new LineEquation2(e, f, g), out intersectionPoint);
		}
	}
}
