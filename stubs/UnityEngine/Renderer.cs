// Stand-in for Unity's Renderer family (MeshRenderer, SkinnedMeshRenderer, LineRenderer), MeshFilter, Mesh and render settings.
using System;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField] Material[] mats = new Material[0]; // copy-on-write: clones may share the array
        bool instanced; // materials already copied for this renderer (the `material` getter)

        public Material sharedMaterial
        {
            get { return mats.Length > 0 ? mats[0] : null; }
            set { Material[] m = new Material[Math.Max(1, mats.Length)]; Array.Copy(mats, m, mats.Length); m[0] = value; mats = m; }
        }
        public Material[] sharedMaterials { get { return (Material[])mats.Clone(); } set { mats = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; } }
        // Reading `material`/`materials` gives this renderer its own copies, as Unity does.
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; instanced = true; }
        }
        public Material[] materials { get { Instance(); return (Material[])mats.Clone(); } set { sharedMaterials = value; instanced = true; } }
        void Instance()
        {
            if (instanced) return;
            instanced = true;
            mats = (Material[])mats.Clone();
            for (int i = 0; i < mats.Length; i++)
                if (mats[i] != null) { mats[i] = new Material(mats[i]); mats[i].name += " (Instance)"; }
        }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[2];
        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= positions.Length) { Debug.LogError("LineRenderer.SetPosition index out of bounds"); return; }
            positions[index] = position;
        }
        public Vector3 GetPosition(int index) { return positions[index]; } // host side
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Bounds bounds;
        public void RecalculateBounds()
        {
            Bounds b = new Bounds(vertices.Length > 0 ? vertices[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 v in vertices) b.Encapsulate(v);
            bounds = b;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        // Reading `mesh` gives this filter its own copy, as Unity does.
        bool instanced;
        public Mesh mesh
        {
            get
            {
                if (!instanced && sharedMesh != null) { sharedMesh = (Mesh)sharedMesh.CloneAsset(); sharedMesh.name += " Instance"; }
                instanced = true;
                return sharedMesh;
            }
            set { sharedMesh = value; instanced = true; }
        }
    }

    public static class StaticBatchingUtility
    {
        // Static batching is a draw-call optimisation: the stand-in draws nothing, so the meshes stay as they are.
        public static void Combine(GameObject staticBatchRoot) { }
    }

    public static class RenderSettings
    {
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
    }
}
