// Stand-in for the engine's rendering and asset types (the engine is not in the repository).
// Nothing is drawn: materials, textures, renderers, particles and cameras hold the values the game
// sets and reads; cameras map screen points to rays and world points for input.
using System;
using System.Collections.Generic;

namespace UnityEngine {

    /// <summary>
    /// Each type keeps only the state the game sets and reads. Materials hold named colours and
    /// floats in dictionaries, and a renderer copies its material the first time material is read.
    /// Cameras map between screen and world using the camera transform, a vertical field of view or
    /// orthographic size, and the screen's aspect.
    /// </summary>
    public class Shader : Object {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        /// <summary>The shader of that name (each name has one).</summary>
        public static Shader Find(string name) {
            Shader shader;
            // Any name yields a shader here, known or not, made on first request; Unity's
            // Shader.Find returns null for a shader it cannot find.
            if(!s_Shaders.TryGetValue(name, out shader)) {
                shader = new Shader { name = name };
                s_Shaders[name] = shader;
            }
            return shader;
        }
    }

    public class Material : Object {
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public Shader shader;
        public Texture mainTexture;

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source) {
            shader = source.shader;
            mainTexture = source.mainTexture;
            name = source.name;
            foreach(var pair in source.m_Colors) m_Colors[pair.Key] = pair.Value;
            foreach(var pair in source.m_Floats) m_Floats[pair.Key] = pair.Value;
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        public void SetColor(string propertyName, Color value) { m_Colors[propertyName] = value; }

        public Color GetColor(string propertyName) {
            Color c;
            return m_Colors.TryGetValue(propertyName, out c) ? c : Color.white;
        }

        public void SetFloat(string propertyName, float value) { m_Floats[propertyName] = value; }

        public float GetFloat(string propertyName) {
            float f;
            return m_Floats.TryGetValue(propertyName, out f) ? f : 0f;
        }

        /// <summary>
        /// Always reports success; Unity's SetPass returns false when the pass cannot be activated.
        /// </summary>
        public bool SetPass(int pass) { return true; }
    }

    public class Texture : Object {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    /// <summary>
    /// Pixels in memory. Encoding and decoding hold the pixel data as raw bytes, with a small
    /// header giving the size; no image format is written.
    /// </summary>
    public class Texture2D : Texture {
        private Color[] m_Pixels;

        public Texture2D(int width, int height) {
            this.width = width;
            this.height = height;
            m_Pixels = new Color[width * height];
        }

        public void ReadPixels(Rect source, int destX, int destY) {
            // The screen is not drawn: what is read is blank.
            for(int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = Color.black;
        }

        public void Apply() { }

        public byte[] EncodeToPNG() {
            var bytes = new byte[8 + m_Pixels.Length * 4];
            BitConverter.GetBytes(width).CopyTo(bytes, 0);
            BitConverter.GetBytes(height).CopyTo(bytes, 4);
            for(int i = 0; i < m_Pixels.Length; i++) {
                bytes[8 + i * 4] = (byte)(Mathf.Clamp01(m_Pixels[i].r) * 255f);
                bytes[9 + i * 4] = (byte)(Mathf.Clamp01(m_Pixels[i].g) * 255f);
                bytes[10 + i * 4] = (byte)(Mathf.Clamp01(m_Pixels[i].b) * 255f);
                bytes[11 + i * 4] = (byte)(Mathf.Clamp01(m_Pixels[i].a) * 255f);
            }
            return bytes;
        }

        public bool LoadImage(byte[] data) {
            if(data == null || data.Length < 8) return false;
            int w = BitConverter.ToInt32(data, 0), h = BitConverter.ToInt32(data, 4);
            if(w <= 0 || h <= 0 || data.Length < 8 + w * h * 4) return false;
            width = w;
            height = h;
            m_Pixels = new Color[w * h];
            for(int i = 0; i < m_Pixels.Length; i++) {
                m_Pixels[i] = new Color(data[8 + i * 4] / 255f, data[9 + i * 4] / 255f, data[10 + i * 4] / 255f, data[11 + i * 4] / 255f);
            }
            return true;
        }
    }

    public static class ImageConversion {
        public static bool LoadImage(this Texture2D texture, byte[] data) { return texture.LoadImage(data); }
        public static byte[] EncodeToPNG(this Texture2D texture) { return texture.EncodeToPNG(); }
    }

    public enum RenderTextureFormat { Default = 7 }

    public enum RenderTextureReadWrite { Default = 0 }

    public class RenderTexture : Texture {
        public static RenderTexture active { get; set; }

        public bool autoGenerateMips { get; set; }
        public bool useMipMap { get; set; }

        public RenderTexture(int width, int height, int depth) {
            this.width = width;
            this.height = height;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth) { }

        public void DiscardContents() { }

        public void Release() { }
    }

    public class Sprite : Object {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) {
            return new Sprite { texture = texture, rect = rect, pivot = pivot };
        }
    }

    public class TextAsset : Object {
        private readonly byte[] m_Bytes;

        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty); }

        /// <summary>An asset imported from a file as it is, as the engine keeps a binary .bytes or .json file.</summary>
        public TextAsset(byte[] bytes) { m_Bytes = bytes; }

        public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes); } }

        public byte[] bytes { get { return m_Bytes; } }
    }

    public class Renderer : Component {
        [SerializeField] private Material m_Material;
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Bounds m_Bounds = new Bounds(Vector3.zero, Vector3.one);

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>
        /// This renderer's own copy of its material, made on first use, as in the engine.
        /// </summary>
        public Material material {
            get {
                if(m_Material != null && !m_OwnMaterial) {
                    m_Material = new Material(m_Material);
                    m_OwnMaterial = true;
                }
                return m_Material;
            }
            set { m_Material = value; m_OwnMaterial = false; }
        }

        private bool m_OwnMaterial;

        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; m_OwnMaterial = false; } }

        /// <summary>
        /// The world bounds: the local bounds moved and scaled with the transform.
        /// </summary>
        public Bounds bounds {
            // The box comes from a fixed local unit box, moved by the transform and scaled by
            // lossyScale with rotation ignored; Unity returns the world-space axis-aligned box
            // enclosing the mesh, so rotated objects get other sizes.
            get { return new Bounds(transform.TransformPoint(m_Bounds.center), Vector3.Scale(m_Bounds.size, transform.lossyScale)); }
        }

    }

    public class MeshRenderer : Renderer { }

    public class Mesh : Object {
        public Bounds bounds = new Bounds(Vector3.zero, Vector3.one);
    }

    public class MeshFilter : Component {
        public Mesh sharedMesh;
        /// <summary>
        /// Reading mesh gives the shared mesh itself, whereas Unity's MeshFilter.mesh makes and
        /// returns a copy on first access, so edits here reach every user of that mesh.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class TrailRenderer : Renderer {
        public void Clear() { }
    }

    public class LineRenderer : Renderer {
        [SerializeField] private List<Vector3> m_Positions = new List<Vector3>();

        public int positionCount {
            get { return m_Positions.Count; }
            set {
                while(m_Positions.Count < value) m_Positions.Add(Vector3.zero);
                if(m_Positions.Count > value) m_Positions.RemoveRange(value, m_Positions.Count - value);
            }
        }

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }

        public void SetPositions(Vector3[] positions) {
            positionCount = positions.Length;
            for(int i = 0; i < positions.Length; i++) m_Positions[i] = positions[i];
        }
    }

    public struct ParticleSystemMinMaxGradient {
        public Color color;
        public ParticleSystemMinMaxGradient(Color color) { this.color = color; }
        public static implicit operator ParticleSystemMinMaxGradient(Color color) { return new ParticleSystemMinMaxGradient(color); }
    }

    /// <summary>
    /// Emits nothing; it holds whether it plays, and its modules hold their settings.
    /// </summary>
    public class ParticleSystem : Component {
        [SerializeField] private MainModuleData m_Main = new MainModuleData();
        [SerializeField] private bool m_EmissionEnabled = true;

        public bool isPlaying { get; private set; }

        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        public void Emit(int count) { }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Clear() { }

        [Serializable]
        private class MainModuleData {
            public ParticleSystemMinMaxGradient startColor = Color.white;
        }

        public struct MainModule {
            private readonly ParticleSystem m_System;
            internal MainModule(ParticleSystem system) { m_System = system; }
            public ParticleSystemMinMaxGradient startColor { get { return m_System.m_Main.startColor; } set { m_System.m_Main.startColor = value; } }
        }

        public struct EmissionModule {
            private readonly ParticleSystem m_System;
            internal EmissionModule(ParticleSystem system) { m_System = system; }
            public bool enabled { get { return m_System.m_EmissionEnabled; } set { m_System.m_EmissionEnabled = value; } }
        }
    }

    public class ParticleSystemRenderer : Renderer { }

    public class Gradient {
        public Color startColor = Color.white;
        public Color endColor = Color.white;

        /// <summary>
        /// Only two end colours are blended linearly; Unity's Gradient evaluates between its colour
        /// and alpha keys.
        /// </summary>
        public Color Evaluate(float time) { return Color.Lerp(startColor, endColor, time); }
    }

    /// <summary>
    /// A perspective camera (or orthographic) over a screen of Screen.width by Screen.height.
    /// </summary>
    public class Camera : Behaviour {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public int cullingMask = -1;
        public RenderTexture targetTexture;

        /// <summary>
        /// The tagged object's camera is returned without checking that it is enabled; Unity
        /// returns the first enabled camera tagged MainCamera.
        /// </summary>
        public static Camera main { get { return GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>(); } }

        /// <summary>
        /// Always the screen's width over height, with no setter and no regard for targetTexture;
        /// Unity's aspect can be set.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public void Render() { }

        public Vector3 ScreenToViewportPoint(Vector3 position) {
            return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
        }

        public Ray ScreenPointToRay(Vector3 position) {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
            return new Ray(orthographic ? near : transform.position, far - near);
        }

        /// <summary>
        /// The world point at the screen position, position.z units in front of the camera.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) {
            float vx = position.x / Screen.width * 2f - 1f, vy = position.y / Screen.height * 2f - 1f;
            float halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * position.z;
            var local = new Vector3(vx * halfHeight * aspect, vy * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToScreenPoint(Vector3 position) {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * local.z;
            if(halfHeight == 0f) return new Vector3(0f, 0f, local.z);
            return new Vector3((local.x / (halfHeight * aspect) + 1f) / 2f * Screen.width, (local.y / halfHeight + 1f) / 2f * Screen.height, local.z);
        }
    }

    public static class GL {
        public const int LINES = 1;

        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex(Vector3 v) { }
    }
}
