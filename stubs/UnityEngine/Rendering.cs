// Stand-in for Unity's rendering types: meshes, renderers, materials, lights and the rest hold
// their values; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object
    {
        /// <summary>
        /// These are plain array fields, so writing an element changes the mesh itself, unlike
        /// Unity, where each read of vertices, normals, uv, colors or triangles returns a copy.
        /// </summary>
        public Vector3[] vertices = new Vector3[0];
        public Vector3[] normals = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public Color32[] colors32 { get { return System.Array.ConvertAll(colors, c => (Color32)c); } set { colors = System.Array.ConvertAll(value, c => (Color)c); } }
        public int[] triangles = new int[0];
        public int vertexCount { get { return vertices.Length; } }
        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds();
                var b = new Bounds(vertices[0], Vector3.zero);
                foreach (var v in vertices) b.Encapsulate(v);
                return b;
            }
            // An assigned bounds is dropped, and the getter always recomputes it from vertices,
            // unlike Unity, which keeps the value set.
            set { }
        }
        /// <summary>A unit cube around the origin: 8 corners, 12 triangles.</summary>
        public static Mesh Cube()
        {
            var m = new Mesh();
            m.vertices = new Vector3[8];
            for (int i = 0; i < 8; i++) m.vertices[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
            m.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            return m;
        }

        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
        /// <summary>
        /// Fills normals with zero vectors, one per vertex, unlike Unity, which computes them from
        /// the triangles.
        /// </summary>
        public void RecalculateNormals() { normals = new Vector3[vertices.Length]; }
        public void RecalculateBounds() { }
        public void Optimize() { }

        /// <summary>Joins the meshes, each moved by its matrix, into this one.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var verts = new List<Vector3>(); var tris = new List<int>(); var cols = new List<Color>(); var uvs = new List<Vector2>();
            // mergeSubMeshes and each subMeshIndex are ignored here, and every mesh's whole
            // triangle list is appended.
            foreach (var ci in combine.Where(c => c.mesh != null))
            {
                int start = verts.Count;
                verts.AddRange(ci.mesh.vertices.Select(v => useMatrices ? ci.transform.MultiplyPoint3x4(v) : v));
                tris.AddRange(ci.mesh.triangles.Select(t => t + start));
                cols.AddRange(ci.mesh.colors.Length == ci.mesh.vertexCount ? ci.mesh.colors : Enumerable.Repeat(Color.white, ci.mesh.vertexCount));
                uvs.AddRange(ci.mesh.uv.Length == ci.mesh.vertexCount ? ci.mesh.uv : Enumerable.Repeat(Vector2.zero, ci.mesh.vertexCount));
            }
            vertices = verts.ToArray(); triangles = tris.ToArray(); colors = cols.ToArray(); uv = uvs.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    /// <summary>A transform as position, rotation and scale: enough to move mesh points.</summary>
    public struct Matrix4x4
    {
        internal Vector3 t, s;
        internal Quaternion r;
        public static Matrix4x4 identity { get { return TRS(Vector3.zero, Quaternion.identity, Vector3.one); } }
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) { return new Matrix4x4 { t = pos, r = q, s = s }; }
        public Vector3 MultiplyPoint3x4(Vector3 p) { return t + r * Vector3.Scale(s, p); }
        public Vector3 MultiplyPoint(Vector3 p) { return MultiplyPoint3x4(p); }
        public Matrix4x4 inverse
        {
            get
            {
                var inv = Quaternion.Inverse(r);
                var si = new Vector3(s.x == 0 ? 0 : 1 / s.x, s.y == 0 ? 0 : 1 / s.y, s.z == 0 ? 0 : 1 / s.z);
                return new Matrix4x4 { r = inv, s = si, t = -Vector3.Scale(si, inv * t) };
            }
        }
        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            return new Matrix4x4 { r = a.r * b.r, s = Vector3.Scale(a.s, b.s), t = a.MultiplyPoint3x4(b.t) };
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        [System.NonSerialized] bool instanced;

        /// <summary>This filter's own copy of the mesh, made on first use, as in Unity.</summary>
        public Mesh mesh
        {
            get
            {
                if (!instanced)
                {
                    var source = sharedMesh ?? new Mesh();
                    // The copy shares the source's arrays, so element writes show in both meshes,
                    // unlike Unity, which copies the data.
                    sharedMesh = new Mesh { vertices = source.vertices, normals = source.normals, uv = source.uv, colors = source.colors, triangles = source.triangles, name = source.name };
                    instanced = true;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; instanced = true; }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true, receiveShadows = true;
        public Material sharedMaterial;
        public Material[] sharedMaterials = new Material[0];
        public Rendering.ShadowCastingMode shadowCastingMode;
        public Material material { get { return sharedMaterial ?? (sharedMaterial = new Material()); } set { sharedMaterial = value; } }
        public Material[] materials { get { return sharedMaterials.Length > 0 ? sharedMaterials : new[] { material }; } set { sharedMaterials = value; } }
        /// <summary>
        /// True whenever the renderer is enabled, unlike Unity, where it depends on a camera seeing
        /// the renderer.
        /// </summary>
        public bool isVisible { get { return enabled; } }
        public Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                var box = filter != null && filter.sharedMesh != null && filter.sharedMesh.vertexCount > 0 ? filter.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.one);
                // Only the min and max corners are transformed, so a rotated object gets a
                // different box than Unity's, which encloses the whole mesh.
                var b = new Bounds(transform.TransformPoint(box.min), Vector3.zero);
                b.Encapsulate(transform.TransformPoint(box.max));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public Vector3[] positions = new Vector3[0];
        public bool useWorldSpace = true;
        public void SetVertexCount(int count) { System.Array.Resize(ref positions, count); }
        public void SetPosition(int index, Vector3 p) { positions[index] = p; }
        public void SetWidth(float start, float end) { }
        public void SetColors(Color start, Color end) { }
    }

    public enum LightType { Spot, Directional, Point }

    public class Light : Behaviour
    {
        public float intensity = 1f, range = 10f, shadowStrength = 1f;
        public Color color = Color.white;
        public LightType type = LightType.Directional;
    }

    public class Cubemap : Texture { }

    public static class RenderSettings
    {
        public static Material skybox;
        public static Color ambientLight;
        public static bool fog;
        public static Color fogColor;
    }

    public class Terrain : Behaviour
    {
        /// <summary>The scene's terrain; this stand-in's ground is flat at the terrain's height.</summary>
        public static Terrain activeTerrain { get { return Object.FindObjectOfType<Terrain>(); } }
        /// <summary>
        /// Always 0 here, unlike Unity, which samples the terrain's heights.
        /// </summary>
        public float SampleHeight(Vector3 worldPosition) { return 0f; }
    }

    public static class Gizmos
    {
        public static Color color;
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 a, Vector3 b) { }
    }

    public static class Handheld
    {
        public static void SetActivityIndicatorStyle(AndroidActivityIndicatorStyle style) { }
        public static void SetActivityIndicatorStyle(iOS.ActivityIndicatorStyle style) { }
        public static void StartActivityIndicator() { }
        public static void StopActivityIndicator() { }
        public static void Vibrate() { }
    }

    public enum AndroidActivityIndicatorStyle { DontShow = -1, Large, InversedLarge, Small, InversedSmall }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.iOS
{
    public enum ActivityIndicatorStyle { DontShow = -1, WhiteLarge, White, Gray }
}
