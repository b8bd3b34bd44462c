using UnityEngine;

/// <summary>
/// A closed outline: Vertices are local positions in order, with one colour a vertex.
/// </summary>
[AddComponentMenu("Organic2D/Deformable Polygon")]
public class o2dDeformablePolygon : MonoBehaviour
{
	public Vector3[] Vertices = new Vector3[0];
	public Color[] Colors = new Color[0];

	/// <summary>
	/// True when the vertices wind counter-clockwise in XY, that is when their signed (shoelace)
	/// area is positive.
	/// </summary>
	public bool CounterClockwise
	{
		get {
			float doubleArea = 0.0f;
			for (int i = 0; i < Vertices.Length; ++i) {
				Vector3 p = Vertices[i];
				Vector3 q = Vertices[(i + 1) % Vertices.Length];
				doubleArea += p.x * q.y - q.x * p.y;
			}
			return doubleArea > 0.0f;
		}
	}
}
