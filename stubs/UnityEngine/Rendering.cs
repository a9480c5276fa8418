// Stand-in for the Unity engine: shaders, materials, meshes, renderers and inert drawing calls. Written from the project's callers; not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Cube = 3,
    }

    public enum MotionVectorGenerationMode
    {
        Camera = 0,
        Object = 1,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
    }

    public class Shader : Object
    {
        // Any name is accepted: there are no shader assets to look up.
        public static Shader Find(string name)
        {
            // A new Shader is returned on every call, so the result is never null, unlike Unity,
            // which returns null when no shader of that name is found.
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        internal Dictionary<string, Color> Colors = new Dictionary<string, Color>();
        internal Dictionary<string, float> Floats = new Dictionary<string, float>();
        internal Dictionary<string, Texture> Textures = new Dictionary<string, Texture>();
        internal Dictionary<string, Vector4> Vectors = new Dictionary<string, Vector4>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        internal Material Copy()
        {
            return new Material(shader)
            {
                name = name,
                Colors = new Dictionary<string, Color>(Colors),
                Floats = new Dictionary<string, float>(Floats),
                Textures = new Dictionary<string, Texture>(Textures),
                Vectors = new Dictionary<string, Vector4>(Vectors),
            };
        }

        public Color color
        {
            get { return Colors.TryGetValue("_Color", out var c) ? c : Color.white; }
            set { Colors["_Color"] = value; }
        }

        public Texture mainTexture
        {
            get { return Textures.TryGetValue("_MainTex", out var t) ? t : null; }
            set { Textures["_MainTex"] = value; }
        }

        public void SetColor(string name, Color value)
        {
            Colors[name] = value;
        }

        public void SetFloat(string name, float value)
        {
            Floats[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            Textures[name] = value;
        }

        public void SetVector(string name, Vector4 value)
        {
            Vectors[name] = value;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; }
        public int[] triangles { get; set; }
        public Vector2[] uv { get; set; }
        public Vector3[] normals { get; set; }
        public Bounds bounds { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public class Renderer : Component
    {
        Material mMaterial;

        // The renderer the material was made for; a copied component or an assigned material gets its own copy on first read.
        Renderer mMaterialOwner;

        public bool enabled { get; set; } = true;

        public int sortingOrder { get; set; }

        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }

        // Never null: created on first read.
        public Material material
        {
            get
            {
                if ((object)mMaterial == null)
                {
                    mMaterial = new Material(null);
                }
                else if (mMaterialOwner != this)
                {
                    mMaterial = mMaterial.Copy();
                }
                mMaterialOwner = this;
                return mMaterial;
            }
            set
            {
                mMaterial = value;
                mMaterialOwner = null;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        internal Vector3[] Positions = new Vector3[0];

        public int positionCount
        {
            get { return Positions.Length; }
            set { System.Array.Resize(ref Positions, System.Math.Max(0, value)); }
        }

        public Color startColor { get; set; } = Color.white;

        public Color endColor { get; set; } = Color.white;

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < Positions.Length)
            {
                Positions[index] = position;
            }
        }
    }

    // A font whose material holds its glyph texture.
    public class Font : Object
    {
        public Material material { get; set; }
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public Font font { get; set; }

        public string text { get; set; } = "";

        public int fontSize { get; set; }
    }

    // Nothing is drawn: the calls only have to be accepted.
    public static class Graphics
    {
        public static void DrawTexture(Rect screenRect, Texture texture)
        {
        }

        public static void DrawTexture(Rect screenRect, Texture texture, Material mat)
        {
        }

        public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color)
        {
        }
    }

    public static class GL
    {
        public static void PushMatrix()
        {
        }

        public static void PopMatrix()
        {
        }

        /// <summary>
        /// Unlike Unity, which loads a projection that maps the given pixel range to the screen,
        /// this keeps no matrix, and the push and pop above keep no stack.
        /// </summary>
        public static void LoadPixelMatrix(float left, float right, float bottom, float top)
        {
        }
    }
}
