/*
 * Each frame, in edit mode as in play mode, passes a rectangle and a color to the scene's
 * CameraController through SetBackgroundColorIfInView, and draws both as gizmos so the area can be
 * placed in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BackgroundColorChanger : MonoBehaviour
{
    private CameraController camController;

    public Color color = Color.white;
    public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
    public bool showBounds = true;

    void Start()
    {
        camController = FindObjectOfType(typeof(CameraController)) as CameraController;
        // Centred once at start; moving the object later leaves the bounds where they were.
        bounds.center = transform.position;
    }

    void Update()
    {
        camController.SetBackgroundColorIfInView(bounds, color);
    }

    void OnDrawGizmos()
    {
        if (showBounds)
        {
            DrawGizmoRectangle(bounds.center, bounds.size.x, bounds.size.y, Color.black);
        }
        Gizmos.color = color;
        Gizmos.DrawSphere(transform.position, 0.2f);
    }
    
    /// <summary>
    /// Outlines an XY rectangle at offset's z, reaching half the width and height to each side;
    /// offset (1,2,0), width 4 and height 2 give corners (-1,1) to (3,3).
    /// </summary>
    public void DrawGizmoRectangle(Vector3 offset, float width, float height, Color color)
    {
        Gizmos.color = color;
        float x = offset.x;
        float y = offset.y;
        float z = offset.z;
        Vector3 BL = new Vector3(-width/2+x, -height/2+y, z);
        Vector3 BR = new Vector3(+width/2+x, -height/2+y, z);
        Vector3 TR = new Vector3(+width/2+x, +height/2+y, z);
        Vector3 TL = new Vector3(-width/2+x, +height/2+y, z);
        Gizmos.DrawLine(BL, BR);
        Gizmos.DrawLine(BR, TR);
        Gizmos.DrawLine(TR, TL);
        Gizmos.DrawLine(TL, BL);
    }

}
