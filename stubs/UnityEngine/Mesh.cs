// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): meshes, renderers, materials, textures and sprites; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private readonly Dictionary<int, int[]> indices = new Dictionary<int, int[]>();

        public Vector2[] uv2 = new Vector2[0];
        public Vector3[] vertices = new Vector3[0];

        public int[] GetIndices(int submesh) => indices.TryGetValue(submesh, out var i) ? i : new int[0];

        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => this.indices[submesh] = indices;

        /// <summary>
        /// Empty in this stub, so bounds never follow the vertices; Unity recomputes them from the
        /// vertices.
        /// </summary>
        public void RecalculateBounds()
        {
        }
    }

    public enum MeshTopology { Triangles }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class MeshRenderer : Component
    {
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public Material material;
    }

    public class MeshCollider : Component
    {
    }

    public class Material : Object
    {
        /// <summary>
        /// Does nothing in this stub; Unity sets the named float on the material's shader.
        /// </summary>
        public void SetFloat(string name, float value)
        {
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
