/*
 * Reads the attached mesh once, records the UVs of its two smallest-x and two largest-x vertices,
 * keeps the renderer's shared material, and hides the renderer; later calls to Initialize do
 * nothing because the initialized flag is set only at the end.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("Organic2D/Sprite Prototype")]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class o2dSpritePrototype : MonoBehaviour
{
	[HideInInspector]
	public Material sharedMaterial;
	public bool premultipliedAlpha = true;
	
	private bool initialized = false;
	
	// uv coords for the corners (tl, tr, bl, br)
	[HideInInspector]
	public Vector2[] uvCorners = new Vector2[4];
	
	public void Initialize()
	{
		if (!initialized) {
			var mesh = GetComponent<MeshFilter>().sharedMesh;
			var vertices = mesh.vertices;
			var uvs = mesh.uv;
			
			var points = new List<Point> (vertices.Length);
			
			// Assumes the mesh's uv array is at least as long as its vertex array.
			for (var i = 0; i < vertices.Length; ++i)
				points.Add (new Point (vertices[i], uvs[i]));

			// Sorts by x, then by y, so a quad at (-1,-1),(-1,1),(1,-1),(1,1) keeps that order and
			// each end pair runs from lower to higher y.
			points.Sort (ComparePoints);
			
			uvCorners [0] = points [0].uv;
			uvCorners [1] = points [1].uv;
			uvCorners [2] = points [points.Count - 2].uv;
			uvCorners [3] = points [points.Count - 1].uv;

			// get ref to untouched shared mat
			sharedMaterial = renderer.sharedMaterial;
			
			// disable renderers of prototype's sprite
			renderer.enabled = false;
			
			initialized = true;
		}
	}

	private int ComparePoints(Point x, Point y) {
		if (x.vertex.x > y.vertex.x)
			return 1;
		if (x.vertex.x < y.vertex.x)
			return -1;
		// Equal y values return 1 rather than 0.
		return x.vertex.y >= y.vertex.y ? 1 : -1;
	}
	
	private struct Point {
		public Vector3 vertex;
		public Vector2 uv;

		public Point(Vector3 vertex, Vector2 uv) {
			this.vertex = vertex;
			this.uv = uv;
		}
	}
}
