/*
 * Shows or hides a set of objects depending on whether a layer-scaled camera position comes near
 * their combined bounds. Start registers with the CameraController, reads the mask and speed for
 * the zone's layer, measures the bounds once and sorts members into those whose renderer alone is
 * switched and those switched as whole GameObjects. After each camera update,
 * PostCameraUpdateUpdate repeats the distance test and flips the members only when visibility
 * changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class BinaryZone : MonoBehaviour, CameraController.IPostCameraUpdateActor
{
    public GameObject[] zoneObjects;
    public bool showBounds;
    
    private Transform mainCameraTransform;
    private CameraController camController;
    
    /// <summary>
    /// Starts true, so members count as shown until the first test finds the camera out of range.
    /// </summary>
    private bool visible = true;
    private List<Renderer> renderersWithColliders = new List<Renderer>(15);
    private List<GameObject> gameObjectsWithoutColliders = new List<GameObject>(15);
    private Bounds totalBounds;
    public string memberLayerOverride = string.Empty;
  
    private float layerSpeed;
    
    void Start()
    {
        camController = FindObjectOfType(typeof(CameraController)) as CameraController;
        camController.RegisterPostCameraUpdateActor(this);
        mainCameraTransform = camController.mainCamera.transform;
        
        int layerMask;
        // An empty override means the zone's own layer; otherwise the layer is looked up by name.
        int layer = memberLayerOverride == string.Empty ? gameObject.layer : LayerMask.NameToLayer(memberLayerOverride);
        camController.GetLayerMaskAndScale(layer, out layerMask, out layerSpeed);
        
        List<Renderer> renderers = new List<Renderer>(zoneObjects.Length);
        foreach (GameObject member in zoneObjects)
        {
            // A member outside the camera's layer mask is only reported; it is still measured and
            // switched.
            if ((layerMask & (1 << member.layer)) == 0)
            {
                Debug.LogError("A GameObject in BinaryZone " + name + " is in layer " + LayerMask.LayerToName(member.layer) + " which isn't in the list of permitted layers for the associated camera.", member);
            }
            renderers.AddRange(member.GetComponentsInChildren<Renderer>());
        }
        
        // Starting from a zero-size box at the zone's position keeps that point inside the bounds
        // even when no renderer is found.
        totalBounds = new Bounds(transform.position, Vector3.zero);
        foreach (Renderer renderer in renderers)
        {
            Bounds rendererBounds = renderer.bounds;
            totalBounds.Encapsulate(rendererBounds.min);
            totalBounds.Encapsulate(rendererBounds.max);
        }
        
        // Shadow lines are read only from the top-level zone objects, not their children.
        foreach (GameObject zoneObject in zoneObjects)
        {
            o2dShadowLine shadowLine = zoneObject.GetComponent<o2dShadowLine>();
            if (shadowLine != null)
            {
                Bounds thisBounds = shadowLine.bounds;
                totalBounds.Encapsulate(thisBounds.min);
                totalBounds.Encapsulate(thisBounds.max);
            }
        }

        // Flattening to z = 0 makes the distance test measure only X and Y.
        totalBounds.extents = new Vector3(totalBounds.extents.x, totalBounds.extents.y, 0);
        totalBounds.center = new Vector3(totalBounds.center.x, totalBounds.center.y, 0);
        
        // Members with a collider have only their renderer switched, so the collider stays active;
        // those with a collider but no renderer are left out; all others are toggled as whole
        // GameObjects.
        foreach (GameObject member in zoneObjects)
        {
            Collider collider = member.GetComponent<Collider>();
            if (collider != null)
            {
                Renderer renderer = member.GetComponent<Renderer>();
                if (renderer != null)
                {
                    renderersWithColliders.Add(renderer);
                }
                else
                {
                    Debug.LogWarning("GameObject in BinaryZone has collider but no renderer. Object will be unaffected.", member);
                }
            }
            else
            {
                gameObjectsWithoutColliders.Add(member);
            }
        }
    }
    
    void OnDestroy()
    {
        if (camController != null)
            camController.UnregisterPostCameraUpdateActor(this);
    }

    #region CameraController.IPostCameraUpdateActor Members
    public void PostCameraUpdateUpdate()
    {
        float height = camController.mainCamera.orthographicSize;
        // orthographicSize is half the view height, so this is half the view width; size 5 on a
        // 1920x1080 screen gives about 8.89.
        float width = (height / Screen.height) * Screen.width;
        
        // A squared radius, matching SqrDistance: 25 + 79 = 104, so members show within about 10.2
        // units.
        float visibilityRadius = height*height + width*width;

        
        // Scales the camera's offset from rootPosition by the layer speed; camera (10,0,-10), root
        // at zero and speed 0.5 give (5,0,-5), then z is dropped.
        Vector3 calibratedMainCameraPosition = (mainCameraTransform.position - camController.rootPosition) * layerSpeed + camController.rootPosition;
		calibratedMainCameraPosition.z = 0;

        // Only a change in visibility writes to the renderers and GameObjects.
        if (visible != (totalBounds.SqrDistance(calibratedMainCameraPosition) <= visibilityRadius))
        {
            visible = !visible;
            foreach (Renderer renderer in renderersWithColliders)
            {
                renderer.enabled = visible;
            }
            
            foreach (GameObject go in gameObjectsWithoutColliders)
            {
                go.active = visible;
            }
        }
    }
    #endregion

    
    void OnDrawGizmos()
    {
        if (showBounds)
        {
            // totalBounds is filled only in Start, so until then this draws at the origin with
            // zero size.
            DrawGizmoRectangle(totalBounds.center, totalBounds.size.x, totalBounds.size.y, Color.red);
        }
    }
    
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
