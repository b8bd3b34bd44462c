using UnityEngine;

/// <summary>
/// A shadow line; BinaryZone adds its world bounds to the zone's bounds.
/// </summary>
[AddComponentMenu("Organic2D/Shadow Line")]
public class o2dShadowLine : MonoBehaviour
{
	public Bounds bounds;
}
