// Stand-in for Unity's renderers and devices (UnityEngine): lights, renderers and materials as
// stored values, cameras that draw nothing, textures (EncodeToPNG writes a valid PNG), shaders
// found in the build's .shader files, particle systems and the animator.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public LightShadows shadows { get; set; }
    }

    public sealed class Shader : Object
    {
        static Dictionary<string, Shader> shaders;

        // Finds a shader declared by a .shader file of the build, else null.
        public static Shader Find(string name)
        {
            if (shaders == null)
            {
                shaders = new Dictionary<string, Shader>();
                foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.shader", SearchOption.AllDirectories))
                {
                    var m = Regex.Match(File.ReadAllText(file), "Shader\\s+\"([^\"]+)\"");
                    if (m.Success) shaders[m.Groups[1].Value] = new Shader { name = m.Groups[1].Value };
                }
            }
            return shaders.TryGetValue(name, out var s) ? s : null;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source)
        {
            name = source.name; shader = source.shader; color = source.color;
            floats = new Dictionary<string, float>(source.floats);
            textures = new Dictionary<string, Texture>(source.textures);
        }
        public void SetFloat(string property, float value) => floats[property] = value;
        public float GetFloat(string property) => floats.TryGetValue(property, out var v) ? v : 0f;
        public void SetTexture(string property, Texture value) => textures[property] = value;
        public Texture GetTexture(string property) => textures.TryGetValue(property, out var t) ? t : null;
        internal override Object CloneAsset() => new Material(this);
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool instanced;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => shared.FirstOrDefault(); set => sharedMaterials = new[] { value }; }
        public Material[] sharedMaterials { get => shared; set { shared = value; instanced = false; } }

        // As in Unity, reading material(s) gives this renderer its own copies.
        public Material[] materials
        {
            get
            {
                if (!instanced) { shared = shared.Select(m => m == null ? null : new Material(m)).ToArray(); instanced = true; }
                return shared;
            }
            set { shared = value; instanced = true; }
        }
        public Material material { get => materials.FirstOrDefault(); set => materials = new[] { value }; }
        internal override void AfterClone() { instanced = false; }
    }

    public class MeshRenderer : Renderer { }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        internal Color[] pixels;
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width; this.height = height;
            pixels = new Color[width * height];
        }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height)
        {
            this.width = width; this.height = height;
            pixels = Enumerable.Repeat(Color.white, width * height).ToArray();
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            // With no active render texture this stub fills the area with black, unlike Unity,
            // which then reads from the screen.
            var rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if (dx >= width || dy >= height) continue;
                    pixels[dy * width + dx] = rt != null && sx < rt.width && sy < rt.height ? rt.pixels[sy * rt.width + sx] : Color.black;
                }
        }
        /// <summary>
        /// Does nothing here, unlike Unity, where Apply uploads the pixels changed since the last
        /// call to the GPU.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    var c = pixels[y * width + x];
                    foreach (var v in new[] { c.r, c.g, c.b, c.a }) raw.WriteByte((byte)Math.Round(Mathf.Clamp01(v) * 255));
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteBE(header, 0, width); WriteBE(header, 4, height);
            header[8] = 8; header[9] = 6;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteBE(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var len = new byte[4]; WriteBE(len, 0, data.Length); s.Write(len);
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(body);
            uint crc = 0xffffffff;
            foreach (var b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
            }
            var c = new byte[4]; WriteBE(c, 0, (int)~crc); s.Write(c);
        }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        public static Camera main
        {
            get
            {
                foreach (var g in Engine.Objects())
                    if (g.CompareTag("MainCamera") && g.activeInHierarchy && g.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
        }
        // Draws nothing: there is no renderer.
        public void Render() { }
    }

    public class ParticleSystem : Component
    {
        public struct EmitParams { }
        bool emitting;
        public bool isEmitting => emitting;
        public bool isPlaying => emitting;
        // Host-readable count of the particles emitted so far.
        public int particleCount { get; private set; }
        public void Play() { emitting = true; }
        public void Stop() { emitting = false; }
        /// <summary>
        /// Only adds to the count, which never falls, unlike Unity, where particleCount is the
        /// number of particles alive now and drops as they die.
        /// </summary>
        public void Emit(EmitParams emitParams, int count) { particleCount += count; }
    }

    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string name) => state == name;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();
        readonly HashSet<string> triggers = new HashSet<string>();
        string state = "";
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public void SetFloat(string name, float value) => floats[name] = value;
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
        /// <summary>
        /// A trigger is only recorded here and is never read or reset, unlike Unity, where it can
        /// fire a transition and is then consumed.
        /// </summary>
        public void SetTrigger(string name) => triggers.Add(name);
        public void SetLayerWeight(int layer, float weight) => weights[layer] = weight;
        /// <summary>
        /// A layer that was never set reads 0 here, the base layer included, whereas Unity always
        /// gives the base layer a weight of 1.
        /// </summary>
        public float GetLayerWeight(int layer) => weights.TryGetValue(layer, out var w) ? w : 0f;
        // The host sets the current state, as the state machine would.
        public void Play(string stateName) => state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { state = state };
    }
}
