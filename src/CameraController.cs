using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The main camera follows the target; each parallax layer camera moves by its layer's speed from
/// rootPosition. Registered actors are called after the cameras have moved.
/// </summary>
public class CameraController : MonoBehaviour
{
    public interface IPostCameraUpdateActor
    {
        void PostCameraUpdateUpdate();
    }

    public Camera mainCamera;
    public Transform target;
    // Layer camera i moves at layerSpeeds[i]; with speed 0.5 it moves half as far as the main camera.
    public Camera[] layerCameras = new Camera[0];
    public float[] layerSpeeds = new float[0];

    [HideInInspector]
    public Vector3 rootPosition;

    private List<IPostCameraUpdateActor> postCameraUpdateActors = new List<IPostCameraUpdateActor>();

    void Awake()
    {
        rootPosition = mainCamera.transform.position;
    }

    void LateUpdate()
    {
        Transform mainTransform = mainCamera.transform;
        mainTransform.position = new Vector3(target.position.x, target.position.y, mainTransform.position.z);
        for (int i = 0; i < layerCameras.Length; i++)
        {
            Vector3 layerPosition = rootPosition + (mainTransform.position - rootPosition) * layerSpeeds[i];
            layerPosition.z = layerCameras[i].transform.position.z;
            layerCameras[i].transform.position = layerPosition;
        }
        foreach (IPostCameraUpdateActor actor in postCameraUpdateActors.ToArray())
        {
            actor.PostCameraUpdateUpdate();
        }
    }

    public void RegisterPostCameraUpdateActor(IPostCameraUpdateActor actor)
    {
        postCameraUpdateActors.Add(actor);
    }

    public void UnregisterPostCameraUpdateActor(IPostCameraUpdateActor actor)
    {
        postCameraUpdateActors.Remove(actor);
    }

    /// <summary>
    /// The culling mask and speed of the camera that renders the layer, the main camera's speed
    /// being 1; mask 0 and speed 1 when no camera renders it.
    /// </summary>
    public void GetLayerMaskAndScale(int layer, out int layerMask, out float scale)
    {
        layerMask = 0;
        scale = 1;
        if ((mainCamera.cullingMask & (1 << layer)) != 0)
        {
            layerMask = mainCamera.cullingMask;
            return;
        }
        for (int i = 0; i < layerCameras.Length; i++)
        {
            if ((layerCameras[i].cullingMask & (1 << layer)) != 0)
            {
                layerMask = layerCameras[i].cullingMask;
                scale = layerSpeeds[i];
                return;
            }
        }
    }

    /// <summary>
    /// Sets the main camera's background colour when the bounds overlap, in x and y, what it sees.
    /// </summary>
    public void SetBackgroundColorIfInView(Bounds bounds, Color color)
    {
        float height = mainCamera.orthographicSize;
        float width = height / Screen.height * Screen.width;
        Vector3 cameraPosition = mainCamera.transform.position;
        Bounds view = new Bounds(new Vector3(cameraPosition.x, cameraPosition.y, bounds.center.z), new Vector3(2 * width, 2 * height, 0));
        if (view.Intersects(bounds))
        {
            mainCamera.backgroundColor = color;
        }
    }
}
