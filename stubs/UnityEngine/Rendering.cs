// Stand-in for the Unity engine: meshes, renderers, materials, cameras and gizmos. Nothing is
// drawn: the classes hold what the scripts give them, and Gizmos records each shape it is asked for.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        List<int[]> triangles = new List<int[]>();

        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public Bounds bounds;

        public int subMeshCount
        {
            get { return triangles.Count; }
            set
            {
                while (triangles.Count < value)
                    triangles.Add(new int[0]);
                triangles.RemoveRange(value, triangles.Count - value);
            }
        }

        public void SetTriangles(int[] indices, int submesh) { triangles[submesh] = indices; }
        public int[] GetTriangles(int submesh) { return triangles[submesh]; }

        public void RecalculateBounds()
        {
            bounds = new Bounds(vertices.Length > 0 ? vertices[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 vertex in vertices)
                bounds.Encapsulate(vertex);
        }

        public void Clear()
        {
            vertices = new Vector3[0];
            uv = new Vector2[0];
            colors = new Color[0];
            triangles.Clear();
            bounds = new Bounds();
        }
    }

    public class Material : Object
    {
        public int renderQueue = 2000;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// mesh gives the shared mesh itself. In Unity, reading MeshFilter.mesh first makes a copy
        /// that only this filter uses.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }

        /// <summary>The world-space box around the corners of the mesh's bounds; a point at the position without a mesh.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null)
                    return new Bounds(transform.position, Vector3.zero);
                Bounds local = filter.sharedMesh.bounds;
                Bounds world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int corner = 1; corner < 8; corner++)
                {
                    Vector3 offset = new Vector3((corner & 1) * local.size.x, ((corner >> 1) & 1) * local.size.y, ((corner >> 2) & 1) * local.size.z);
                    world.Encapsulate(transform.TransformPoint(local.min + offset));
                }
                return world;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
        public int cullingMask = -1;
    }

    public static class Gizmos
    {
        /// <summary>One shape that a script drew: a line from From to To, or a sphere at From with Radius.</summary>
        public class Shape
        {
            public string Kind;
            public Color Color;
            public Vector3 From, To;
            public float Radius;
        }

        public static readonly List<Shape> drawn = new List<Shape>();
        public static Color color = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { drawn.Add(new Shape { Kind = "Line", Color = color, From = from, To = to }); }
        public static void DrawSphere(Vector3 center, float radius) { drawn.Add(new Shape { Kind = "Sphere", Color = color, From = center, Radius = radius }); }
        public static void DrawWireSphere(Vector3 center, float radius) { drawn.Add(new Shape { Kind = "WireSphere", Color = color, From = center, Radius = radius }); }
    }
}
