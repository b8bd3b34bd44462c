/*
 * Static helpers: a screen DPI with a fallback value, and a gizmo rectangle outline in the x-y
 * plane.
 */
using UnityEngine;

public class Util : MonoBehaviour
{
    // There needs to be some default value, which is the iPhone 3GS' DPI
    private const float DEFAULT_DPI = 163;

    public static float GetDPI()
    {
        // Screen.dpi is 0 when the platform cannot report it, and then the default is returned.
        return Screen.dpi == 0 ? DEFAULT_DPI : Screen.dpi;
    }
    public static void DrawGizmoRectangle(Vector3 worldCenter, float width, float height, Color color)
    {
        Gizmos.color = color;
        float halfwidth = width/2;
        float halfheight = height/2;
        // Corners sit half the width and height from the center: center (0, 0, 5), width 4, height
        // 2 gives (-2, -1, 5) to (2, 1, 5).
        Vector3 bottomLeft = new Vector3(-halfwidth + worldCenter.x, -halfheight + worldCenter.y, worldCenter.z);
        Vector3 bottomRight = new Vector3(halfwidth + worldCenter.x, -halfheight + worldCenter.y, worldCenter.z);
        Vector3 topRight = new Vector3(halfwidth + worldCenter.x, halfheight + worldCenter.y, worldCenter.z);
        Vector3 topLeft = new Vector3(-halfwidth + worldCenter.x, halfheight + worldCenter.y, worldCenter.z);
        Gizmos.DrawLine(bottomLeft, bottomRight);
        Gizmos.DrawLine(bottomRight, topRight);
        Gizmos.DrawLine(topRight, topLeft);
        Gizmos.DrawLine(topLeft, bottomLeft);
    }
}
