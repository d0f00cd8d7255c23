// Stand-in for UnityEngine's rendering types, with no GPU: textures are Color arrays on the CPU,
// renderers and materials only hold values, shaders are the .shader files shipped with the build,
// there is no baked NavMesh, and Gizmos and the IMGUI drawing calls draw nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextureFormat { R8 }
    public enum RenderTextureFormat { R8 }
    public enum FilterMode { Point, Bilinear }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        protected bool redOnly;
        internal Color[] pixels;

        protected void Allocate(int w, int h, bool r8) { width = w; height = h; redOnly = r8; pixels = new Color[w * h]; }
        // An R8 texture keeps only the red channel; reads give (r, 0, 0, 1).
        internal Color Fit(Color c) => redOnly ? new Color(c.r, 0f, 0f, 1f) : c;
        // What a GPU copy or draw sees of this texture.
        internal virtual Color[] GpuPixels => pixels;
    }

    // SetPixel/SetPixels/ReadPixels change the CPU copy that GetPixel reads; Apply uploads it,
    // which is what Graphics.Blit copies from.
    public class Texture2D : Texture
    {
        Color[] uploaded;

        public Texture2D(int width, int height) => Allocate(width, height, false);
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) => Allocate(width, height, format == TextureFormat.R8);

        internal override Color[] GpuPixels => uploaded ??= new Color[pixels.Length];

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = Fit(color);
        }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Fit(colors[i]);
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();

        public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];

        public void Apply() => uploaded = (Color[])pixels.Clone();

        // Copies the rect of RenderTexture.active (pixels, y up) to (destX, destY); a read past the
        // source's edge takes the edge pixel.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture src = RenderTexture.active;
            if (src == null) return;
            int sx = (int)source.x, sy = (int)source.y;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int fx = Math.Clamp(sx + x, 0, src.width - 1), fy = Math.Clamp(sy + y, 0, src.height - 1);
                    SetPixel(destX + x, destY + y, src.pixels[fy * src.width + fx]);
                }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) => Allocate(width, height, format == RenderTextureFormat.R8);

        // Frees the GPU memory: the contents are lost.
        public void Release() => pixels = new Color[width * height];
    }

    public static class Graphics
    {
        // Copies src into dst, sampling the nearest texel when the sizes differ.
        public static void Blit(Texture source, RenderTexture dest)
        {
            Color[] from = source.GpuPixels;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                {
                    int sx = x * source.width / dest.width, sy = y * source.height / dest.height;
                    dest.pixels[y * dest.width + x] = dest.Fit(from[sy * source.width + sx]);
                }
        }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            RenderTexture rt = RenderTexture.active;
            if (rt == null || !clearColor) return;
            Array.Fill(rt.pixels, rt.Fit(backgroundColor));
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();

        // The shaders the build ships as .shader files in the program's folder, by their
        // first `Shader "Name"` declaration.
        public static Shader Find(string name)
        {
            if (found.TryGetValue(name, out Shader known)) return known;
            foreach (string file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.shader", SearchOption.AllDirectories))
            {
                Match m = Regex.Match(File.ReadAllText(file), "\\bShader\\s*\"([^\"]*)\"");
                if (m.Success && m.Groups[1].Value == name) return found[name] = new Shader { name = name };
            }
            return null;
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            textures = new Dictionary<string, Texture>(source.textures);
            colors = new Dictionary<string, Color>(source.colors);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : Color.clear;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out Texture t) ? t : null;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
        public void RecalculateNormals() { }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    // A renderer is a flag and a material; a new one has its own white default material.
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; } = new Material((Shader)null) { name = "Default-Material", color = Color.white };

        // Each renderer uses a material of its own: a clone gets a copy of the original's.
        protected internal override void OnCloned()
        {
            if (material != null) material = new Material(material);
        }
    }

    public class MeshRenderer : Renderer { }

    public class Animator : Behaviour
    {
        public void SetTrigger(string name) { }
    }

    // Editor-only drawing: nothing here.
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    // Immediate-mode GUI, called from OnGUI. GUI space has y down from the top of the screen.
    public static class GUI
    {
        public static bool Button(Rect position, string text)
        {
            if (!Input.GetMouseButtonDown(0)) return false;
            Vector3 m = Input.mousePosition;
            return position.Contains(new Vector2(m.x, Screen.height - m.y));
        }

        public static void Box(Rect position, string text) { }
        public static void DrawTexture(Rect position, Texture image) { }
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    // No navmesh is baked, so no position is ever found on it.
    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = default;
            return false;
        }
    }
}
