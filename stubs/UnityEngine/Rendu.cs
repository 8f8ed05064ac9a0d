// Doublure du moteur Unity : maillages, matières, textures, images, lumières et rendus,
// gardés comme de simples données ; rien n'est dessiné.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Normals, UVs, triangles and pixels are discarded. Only mesh vertices are kept, and only to
    /// compute bounds.
    /// </summary>
    public enum TextureFormat { RGBA32 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum LightType { Spot, Directional, Point }

    public class Mesh : Object
    {
        private List<Vector3> sommets = new List<Vector3>();
        internal Vector3 min, max;

        public void SetVertices(List<Vector3> points) => sommets = new List<Vector3>(points);
        public void SetNormals(List<Vector3> normales) { }
        public void SetUVs(int canal, List<Vector2> uv) { }
        public void SetTriangles(List<int> triangles, int sousMaillage) { }
        public void RecalculateTangents() { }

        public void RecalculateBounds()
        {
            if (sommets.Count == 0) return;
            min = max = sommets[0];
            foreach (Vector3 p in sommets)
            {
                min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
            }
        }
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        public TextureWrapMode wrapMode;

        public Texture2D(int largeur, int hauteur, TextureFormat format, bool mipChain) { }
        public void SetPixels(Color[] couleurs) { }
        public void Apply(bool updateMipmaps) { }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { name = texture.name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Color color = Color.white;

        public Material(Material modele)
        {
            if (modele == null) return;
            color = modele.color;
            textures = new Dictionary<string, Texture>(modele.textures);
        }

        public Texture mainTexture { get => textures.TryGetValue("_MainTex", out Texture t) ? t : null; set => textures["_MainTex"] = value; }
        /// <summary>
        /// This stub reports "_Color" as always present and textures once set. In Unity, the answer
        /// depends on the material's shader.
        /// </summary>
        public bool HasProperty(string nom) => nom == "_Color" || textures.ContainsKey(nom);
        public void SetTexture(string nom, Texture texture) => textures[nom] = texture;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
    }

    public class MeshRenderer : Renderer { }

    public class LODGroup : Component { }

    public class Light : Behaviour
    {
        public LightType type;
        public Color color;
        public float range;
        public float intensity;
    }
}
