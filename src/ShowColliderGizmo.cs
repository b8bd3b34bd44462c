/*
 * Draws the BoxCollider's world bounds as a rectangle in the x-y plane at the bounds' center
 * depth, in the chosen color, while showBorderOfCollider is set.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class ShowColliderGizmo : MonoBehaviour {

    public bool showBorderOfCollider = true;
    public bool dashed = true;
    public Color color = Color.green;

	void OnDrawGizmos()
    {
        if (!showBorderOfCollider)
            return;
        Gizmos.color = color;
        // Corners come from the axis-aligned world bounds, so a rotated box shows its enclosing
        // rectangle.
        Vector3 bottomLeft = new Vector3(collider.bounds.min.x, collider.bounds.min.y, collider.bounds.center.z);
        Vector3 bottomRight = new Vector3(collider.bounds.max.x, collider.bounds.min.y, collider.bounds.center.z);
        Vector3 topRight = new Vector3(collider.bounds.max.x, collider.bounds.max.y, collider.bounds.center.z);
        Vector3 topLeft = new Vector3(collider.bounds.min.x, collider.bounds.max.y, collider.bounds.center.z);
        Gizmos.DrawLine(bottomLeft, bottomRight);
        Gizmos.DrawLine(bottomRight, topRight);
        Gizmos.DrawLine(topRight, topLeft);
        Gizmos.DrawLine(topLeft, bottomLeft);
    }
}
