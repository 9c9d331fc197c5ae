// The engine's stand-in: holders with no output for meshes, materials, shaders, textures,
// sprites, renderers, lights, cameras (real projection math), colliders, audio, a microphone
// that records a generated tone, and render settings. Physics queries find nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public class Shader : Object
    {
        Shader(string n) { name = n; }
        static readonly Dictionary<string, Shader> all = new Dictionary<string, Shader>();
        /// <summary>
        /// Never returns null here: an unknown name makes and caches a new shader, while Unity
        /// returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string n) { lock (all) { if (!all.TryGetValue(n, out var s)) all[n] = s = new Shader(n); return s; } }
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public int renderQueue { get; set; }
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Material(Shader s) { shader = s; name = s?.name ?? ""; }
        public Material(Material m) { shader = m.shader; color = m.color; renderQueue = m.renderQueue; name = m.name; foreach (var p in m.props) props[p.Key] = p.Value; }
        public void SetColor(string n, Color c) { props[n] = c; if (n == "_Color" || n == "_BaseColor") color = c; }
        public void EnableKeyword(string k) => props["#" + k] = true;
    }

    public class Mesh : Object
    {
        public IndexFormat indexFormat { get; set; }
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color[] colors { get => Array.ConvertAll(colors32, c => (Color)c); set => colors32 = Array.ConvertAll(value, c => (Color32)c); }
        public Color32[] colors32 { get; set; } = new Color32[0];
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds { get; set; }
        public int vertexCount => vertices.Length;
        public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors32 = new Color32[0]; triangles = new int[0]; }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        public void SetNormals(List<Vector3> n) => normals = n.ToArray();
        public void SetColors(List<Color32> c) => colors32 = c.ToArray();
        public void SetColors(List<Color> c) => colors = c.ToArray();
        /// <summary>
        /// The submesh index is ignored and the given triangles replace the single list; Unity sets
        /// the indices of the given submesh only.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) => triangles = t.ToArray();
        public void SetTriangles(int[] t, int submesh) => triangles = t;
        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[vertices.Length];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                int a = triangles[i], b = triangles[i + 1], c = triangles[i + 2];
                Vector3 f = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals = n;
        }
    }

    public enum TextureFormat { RGBA32, RGB24, ARGB32, Alpha8 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>A texture whose pixels are kept and readable; nothing is drawn.</summary>
    public class Texture2D : Texture
    {
        Color32[] px;
        public TextureFormat format { get; }
        public Texture2D(int w, int h) : this(w, h, TextureFormat.RGBA32, true) { }
        public Texture2D(int w, int h, TextureFormat f, bool mipChain) { width = w; height = h; format = f; px = new Color32[w * h]; }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) px[y * width + x] = c; }
        /// <summary>
        /// Out-of-range coordinates are always clamped here; Unity clamps or repeats them by the
        /// texture's wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => px[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void SetPixels32(Color32[] p) { Array.Copy(p, px, Math.Min(p.Length, px.Length)); }
        public Color32[] GetPixels32() => (Color32[])px.Clone();
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int w, int h, int depth) { width = w; height = h; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot) => Create(t, r, pivot, 100f);
        /// <summary>
        /// The pivot is dropped here; Unity keeps it on the sprite and places the sprite around it.
        /// </summary>
        public static Sprite Create(Texture2D t, Rect r, Vector2 pivot, float ppu) => new Sprite { texture = t, rect = r, pixelsPerUnit = ppu };
    }

    public class Renderer : Component
    {
        bool on = true;
        public bool enabled { get => on; set => on = value; }
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// Returns the shared material itself; Unity's material getter makes an instance copy for
        /// this renderer on first access, so edits there don't reach other renderers.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        /// <summary>
        /// One material is kept, so setting several stores the first and reading gives a
        /// one-element array; Unity keeps the whole array.
        /// </summary>
        public Material[] sharedMaterials { get => new[] { sharedMaterial }; set => sharedMaterial = value.Length > 0 ? value[0] : null; }
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public int sortingOrder { get; set; }
        public Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                if (mf == null || mf.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
                var lb = mf.sharedMesh.bounds; var b = new Bounds(transform.TransformPoint(lb.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }
    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }
    public enum LightRenderMode { Auto, ForcePixel, ForceVertex }
    public class Light : Behaviour
    {
        public LightRenderMode renderMode { get; set; }
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (var go in EngineLoop.objects)
                    if (!go.destroyed && go.activeInHierarchy && go.tag == "MainCamera")
                    { var c = go.GetComponent<Camera>(); if (c != null && c.enabled) return c; }
                return null;
            }
        }
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; }
        public RenderTexture targetTexture { get; set; }
        /// <summary>Nothing is drawn.</summary>
        public void Render() { }
        public float aspect => (float)Screen.width / Screen.height;
        /// <summary>Screen pixels (y up) and the depth along the view axis.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = transform.InverseTransformPoint(p);
            float f = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = v.z == 0f ? 1e-6f : v.z;
            float nx = v.x * f / aspect / z, ny = v.y * f / z;
            return new Vector3((nx * 0.5f + 0.5f) * Screen.width, (ny * 0.5f + 0.5f) * Screen.height, v.z);
        }
        /// <summary>
        /// The ray starts at the camera position here; Unity starts it on the near clip plane.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 s)
        {
            float f = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float nx = (s.x / Screen.width * 2f - 1f) * f * aspect, ny = (s.y / Screen.height * 2f - 1f) * f;
            return new Ray(transform.position, transform.TransformDirection(new Vector3(nx, ny, 1f)));
        }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
    }
    public static class QualitySettings
    {
        public static float shadowDistance { get; set; } = 150f;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }
    /// <summary>
    /// Moves its object by the motion asked, whole, since no collider stops it; velocity is the
    /// last motion over the frame's step. With no ground to touch it is never grounded.
    /// </summary>
    public class CharacterController : Collider
    {
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        public Vector3 velocity { get; private set; }
        public bool isGrounded => false;
        public void Move(Vector3 motion)
        {
            transform.position += motion;
            velocity = Time.deltaTime > 0f ? motion / Time.deltaTime : Vector3.zero;
        }
    }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }
    /// <summary>No physics world: every query finds nothing.</summary>
    public static class Physics
    {
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 dir, float maxDistance, int layerMask, QueryTriggerInteraction q) => new RaycastHit[0];
        public static bool Raycast(Vector3 origin, Vector3 dir, out RaycastHit hit, float maxDistance) { hit = default; return false; }
    }

    public static class Resources
    {
        /// <summary>No resource folder ships: every load finds nothing.</summary>
        public static T Load<T>(string path) where T : Object => null;
    }

    /// <summary>Samples kept, nothing played.</summary>
    public class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public static AudioClip Create(string name, int samples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = samples, channels = channels, frequency = frequency, data = new float[samples * channels] };
        public bool SetData(float[] d, int offset) { Array.Copy(d, 0, data, offset, Math.Min(d.Length, data.Length - offset)); return true; }
        public bool GetData(float[] d, int offset) { Array.Copy(data, offset, d, 0, Math.Min(d.Length, data.Length - offset)); return true; }
    }
    /// <summary>The microphone: one device that records a steady generated tone into a looping clip.</summary>
    public static class Microphone
    {
        static AudioClip clip;
        static float startAt;
        public static AudioClip Start(string device, bool loop, int lengthSec, int frequency)
        {
            clip = AudioClip.Create("Microfone", lengthSec * frequency, 1, frequency, false);
            var d = new float[clip.samples];
            for (int i = 0; i < d.Length; i++) d[i] = 0.3f * Mathf.Sin(2f * Mathf.PI * 440f * i / frequency);
            clip.SetData(d, 0);
            startAt = Time.unscaledTime;
            return clip;
        }
        public static void End(string device) { clip = null; }
        public static int GetPosition(string device) => clip == null ? 0 : (int)((Time.unscaledTime - startAt) * clip.frequency) % clip.samples;
    }
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        bool playing;
        float endAt;
        public bool isPlaying => playing && (loop || Time.unscaledTime < endAt);
        public void Play() { playing = clip != null; endAt = Time.unscaledTime + (clip?.length ?? 0f) / Mathf.Max(0.01f, Mathf.Abs(pitch)); }
        public void Stop() { playing = false; }
    }
}
