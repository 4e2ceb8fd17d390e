// Stand-in for UnityEngine's assets, renderers, audio, camera, input and physics: no drawing and no sound; art is a blank
// placeholder; a tap from the host is a one-frame mouse press that hits the tapped object's collider; a swipe is one touch.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Textures keep a colour array and take only the size from loaded images, writing their own
    /// PNG when asked. Input turns the host's taps and queued swipe touches into state for one
    /// frame between BeginFrame and EndFrame, and Physics.Raycast answers from that state.
    /// </summary>
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public enum TextureFormat { ARGB32 = 5, RGB24 = 3, RGBA32 = 4, RGB565 = 7 }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture2D : Texture
    {
        Color[] pixels;
        byte[] encoded;

        public Texture2D(int width, int height) { Resize(width, height); }
        /// <summary>
        /// The format and mipChain arguments are ignored, whereas Unity's constructor uses the
        /// format to choose how pixels are stored.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }

        // Reads the size from a PNG or JPEG header; the picture itself is not decoded (nothing draws it).
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                Resize(BigEndian(data, 16), BigEndian(data, 20));
                encoded = data;
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte marker = data[i + 1];
                    int len = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        Resize((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]);
                        encoded = data;
                        return true;
                    }
                    i += 2 + len;
                }
            }
            return false;
        }

        static int BigEndian(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    int sx = x + i, sy = y + j;
                    if (sx >= 0 && sy >= 0 && sx < width && sy < height) result[j * blockWidth + i] = pixels[sy * width + sx];
                }
            return result;
        }
        public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); encoded = null; }
        public void Apply() { }
        public byte[] EncodeToPNG() => encoded ?? Png(width, height, pixels);
        /// <summary>
        /// Ignores quality and returns PNG bytes, unlike Unity, which returns JPEG data.
        /// </summary>
        public byte[] EncodeToJPG(int quality) => EncodeToPNG();
        internal Texture2D Copy() { var t = new Texture2D(width, height) { name = name }; t.pixels = (Color[])pixels.Clone(); t.encoded = encoded; return t; }

        static byte[] Png(int w, int h, Color[] px)
        {
            w = Math.Max(w, 1); h = Math.Max(h, 1);
            var raw = new MemoryStream();
            for (int y = h - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < w; x++)
                {
                    Color c = px != null && y * w + x < px.Length ? px[y * w + x] : Color.clear;
                    raw.WriteByte((byte)(Mathf.Clamp01(c.r) * 255)); raw.WriteByte((byte)(Mathf.Clamp01(c.g) * 255));
                    raw.WriteByte((byte)(Mathf.Clamp01(c.b) * 255)); raw.WriteByte((byte)(Mathf.Clamp01(c.a) * 255));
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
            var ihdr = new byte[13];
            ihdr[0] = (byte)(w >> 24); ihdr[1] = (byte)(w >> 16); ihdr[2] = (byte)(w >> 8); ihdr[3] = (byte)w;
            ihdr[4] = (byte)(h >> 24); ihdr[5] = (byte)(h >> 16); ihdr[6] = (byte)(h >> 8); ihdr[7] = (byte)h;
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            byte[] t = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(new[] { (byte)(data.Length >> 24), (byte)(data.Length >> 16), (byte)(data.Length >> 8), (byte)data.Length });
            s.Write(t); s.Write(data);
            uint crc = Crc(t.Concat(data));
            s.Write(new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc });
        }

        static uint Crc(IEnumerable<byte> bytes)
        {
            uint c = 0xFFFFFFFF;
            foreach (byte b in bytes) { c ^= b; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1; }
            return c ^ 0xFFFFFFFF;
        }
    }

    public class WebCamTexture : Texture
    {
        public WebCamTexture(int width, int height) { this.width = width; this.height = height; }
        public void Play() => Engine.Log("[Camera] no camera on this machine");
        public void Stop() { }
        public Color[] GetPixels(int x, int y, int w, int h) => new Color[w * h];
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        /// <summary>
        /// Measured in texture pixels and centred on zero, while Unity gives bounds in world units
        /// (pixels divided by pixels per unit) shifted by the pivot.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width, rect.height, 0));

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture?.name ?? "" };
        /// <summary>
        /// pixelsPerUnit is dropped, though Unity uses it to scale the sprite into world units.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot);
        /// <summary>Missing art: a blank sprite carrying the asked name.</summary>
        public static Sprite Placeholder(string name) => new Sprite { texture = new Texture2D(2, 2) { name = name }, rect = new Rect(0, 0, 2, 2), name = name };
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
    }

    public class ParticleSystem : Component
    {
        public void Play() { }
        public void Stop() { }
    }

    public class AudioClip : Object
    {
        public float length { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public void Play() { if (!AudioListener.pause) Engine.Log("[Audio] play " + clip?.name); }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { if (!AudioListener.pause) Engine.Log("[Audio] play " + clip?.name); }
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Falls back to any Camera when none is tagged MainCamera, where Unity returns null.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")) ?? Object.FindObjectOfType<Camera>();
        public float aspect { get; set; } = 16f / 9f;
        /// <summary>
        /// Starts the ray at the screen position itself and points it along +z, instead of
        /// projecting it through the camera as Unity does.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position) => new Ray(position, new Vector3(0, 0, 1));
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        static GameObject tapTarget, nextTap;
        static bool down;
        public static bool simulateMouseWithTouches { get; set; }
        public static Vector3 mousePosition { get; private set; }
        static readonly Queue<Touch> swipe = new Queue<Touch>();
        static readonly Func<bool> swiping = () => swipe.Count > 0;
        static Touch? touch;
        public static int touchCount => touch.HasValue ? 1 : 0;
        public static Touch[] touches => touch.HasValue ? new[] { touch.Value } : new Touch[0];
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
        public static bool GetMouseButton(int button) => button == 0 && down;

        /// <summary>The host's tap: during the next frame the mouse button is down over this object.</summary>
        public static void Tap(GameObject target) => nextTap = target;
        internal static GameObject Target => tapTarget;
        internal static void Clear() { tapTarget = nextTap = null; down = false; swipe.Clear(); touch = null; }

        /// <summary>The host's swipe: a finger goes down mid-screen and moves dx across over several frames, as a finger does.</summary>
        public static void Swipe(float dx)
        {
            const int moves = 6;
            Vector2 start = new Vector2(Screen.width / 2f, Screen.height / 2f);
            swipe.Enqueue(new Touch { phase = TouchPhase.Began, position = start });
            for (int i = 1; i <= moves; i++)
                swipe.Enqueue(new Touch { phase = TouchPhase.Moved, position = start + new Vector2(dx * i / moves, 0) });
            swipe.Enqueue(new Touch { phase = TouchPhase.Ended, position = start + new Vector2(dx, 0) });
            if (!Engine.Pending.Contains(swiping)) Engine.Pending.Add(swiping);
        }

        internal static void BeginFrame()
        {
            touch = swipe.Count > 0 ? swipe.Dequeue() : (Touch?)null;
            tapTarget = nextTap; nextTap = null; down = tapTarget != null;
            if (!down) return;
            mousePosition = tapTarget.transform.position;
            foreach (MonoBehaviour mb in tapTarget.GetComponents<MonoBehaviour>()) Engine.Send(mb, "OnMouseDown");
        }
        internal static void EndFrame() { tapTarget = null; down = false; touch = null; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
        public Vector3 point { get; internal set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }
    public class BoxCollider : Collider { public Vector3 size { get; set; } = Vector3.one; public Vector3 center { get; set; } }

    public class Collider2D : Behaviour { public Vector2 offset { get; set; } }
    public class BoxCollider2D : Collider2D { public Vector2 size { get; set; } = new Vector2(1, 1); }

    public static class Physics
    {
        // The only thing under the pointer is what the host tapped, if it has a collider.
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            GameObject target = Input.Target;
            Collider c = target != null ? target.GetComponent<Collider>() : null;
            if (c == null || !c.enabled) return false;
            hit = new RaycastHit { collider = c, point = target.transform.position };
            return true;
        }
        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray, out hit, float.PositiveInfinity);
    }
}
