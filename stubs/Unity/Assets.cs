// Stand-in for Unity's assets and their loading: Resources over a folder (src/Resources unless the host names
// another; paths without extension, matched without regard to case), AssetBundle over a folder, and the asset
// types the scripts use. .json/.txt -> TextAsset, .png -> Texture2D or Sprite (size read from the header),
// .wav -> AudioClip (length read from the header), .guiskin -> GUISkin; GameObject -> a prefab the host
// registered; any other type -> a blank object of that type when a file of that name exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class Texture : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // No pixels are kept: nothing is drawn.
        public void SetPixel(int x, int y, Color color)
        {
        }

        /// <summary>
        /// Does nothing, unlike Unity's Apply, which uploads the texture's changed pixels to the
        /// GPU.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a new Shader bearing the asked name, unlike Unity, which gives null when no
        /// shader of that name is found.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();

        public Material(Shader shader) { name = shader.name; }

        public Material(Material source)
        {
            name = source.name;
            m_Textures = new Dictionary<string, Texture>(source.m_Textures);
            mainTextureOffset = source.mainTextureOffset;
        }

        public Vector2 mainTextureOffset { get; set; }
        public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
        public Texture GetTexture(string name) { Texture t; return m_Textures.TryGetValue(name, out t) ? t : null; }
    }

    public class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];

        public int[] triangles { get; set; }
        public Bounds bounds { get; set; }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                m_Vertices = (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // No normals are kept: nothing is lit.
        public void RecalculateNormals()
        {
        }
    }

    public class AssetBundleManifest : Object
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_Done;
        internal float m_Progress;
        internal string m_Scene;
        internal SceneManagement.LoadSceneMode m_Mode;
        internal bool m_Queued;

        public bool isDone { get { return m_Done; } }
        public float progress { get { return m_Progress; } }
        public bool allowSceneActivation { get; set; } = true;

        // A scene load reaches 0.9 over a few frames, then waits for allowSceneActivation.
        internal void Tick()
        {
            if (m_Queued)
                return;
            if (m_Progress < 0.9f)
                m_Progress = Math.Min(0.9f, m_Progress + 0.3f);
            else if (allowSceneActivation)
            {
                m_Queued = true;
                Runtime.s_PendingLoads.Add(new KeyValuePair<string, SceneManagement.LoadSceneMode>(m_Scene, m_Mode));
            }
        }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class AssetBundle : Object
    {
        string m_Folder;

        public static AssetBundle LoadFromFile(string path)
        {
            // The bundle here is a folder of loose files, unlike Unity, which opens a bundle
            // archive file at this path.
            if (!Directory.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            return new AssetBundle { m_Folder = path, name = Path.GetFileName(path) };
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            string file = Directory.GetFiles(m_Folder).FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
            // The request is already done, with progress 1, when it is returned, unlike Unity,
            // where an asynchronous load finishes on a later frame.
            return new AssetBundleRequest { asset = file == null ? null : Resources.FromFile(file, type), m_Done = true, m_Progress = 1f };
        }
    }

    public static class Resources
    {
        internal static string s_Root;
        internal static Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        static Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static string[] s_Files;

        internal static void Reset(string root)
        {
            s_Root = root;
            s_Files = null;
            s_Prefabs.Clear();
            s_Cache.Clear();
        }

        internal static string Root
        {
            get
            {
                foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    for (string dir = start; dir != null && s_Root == null; dir = Path.GetDirectoryName(dir))
                        if (Directory.Exists(Path.Combine(dir, "src", "Resources")))
                            s_Root = Path.Combine(dir, "src", "Resources");
                return s_Root;
            }
        }

        static string[] AllFiles
        {
            get
            {
                if (s_Files == null)
                    s_Files = Root == null || !Directory.Exists(Root) ? new string[0]
                        : Directory.GetFiles(Root, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).ToArray();
                return s_Files;
            }
        }

        // Files whose path below the root, without extension, is `path` (any case).
        static IEnumerable<string> Files(string path)
        {
            string wanted = path.Replace('\\', '/').Trim('/');
            return AllFiles.Where(f => string.Equals(Relative(f), wanted, StringComparison.OrdinalIgnoreCase));
        }

        static string Relative(string file)
        {
            string rel = Path.GetRelativePath(Root, file).Replace('\\', '/');
            return rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
        }

        static Type NaturalType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".json":
                case ".txt":
                case ".bytes":
                    return typeof(TextAsset);
                case ".png":
                    return typeof(Texture2D);
                case ".wav":
                    return typeof(AudioClip);
                case ".guiskin":
                    return typeof(GUISkin);
                default:
                    return null;
            }
        }

        internal static Object FromFile(string file, Type type)
        {
            Type natural = NaturalType(file);
            string name = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(Sprite) && natural == typeof(Texture2D))
                return new Sprite { name = name, texture = (Texture2D)FromFile(file, typeof(Texture2D)) };
            if (natural == null)
            {
                if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type == typeof(TextAsset) || typeof(Texture).IsAssignableFrom(type) || type == typeof(AudioClip))
                    return null;
                Object blank = (Object)Activator.CreateInstance(type, true);
                blank.name = name;
                return blank;
            }
            if (!type.IsAssignableFrom(natural))
                return null;
            byte[] data = File.ReadAllBytes(file);
            if (natural == typeof(TextAsset))
                return new TextAsset { name = name, text = Encoding.UTF8.GetString(data).TrimStart('\uFEFF') };
            if (natural == typeof(Texture2D))
                return new Texture2D(data.Length >= 24 ? BigEndian(data, 16) : 0, data.Length >= 24 ? BigEndian(data, 20) : 0) { name = name };
            if (natural == typeof(AudioClip))
                return new AudioClip { name = name, length = WavLength(data) };
            return new GUISkin { name = name };
        }

        static int BigEndian(byte[] d, int i) { return (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3]; }

        static float WavLength(byte[] d)
        {
            int byteRate = 0;
            for (int i = 12; i + 8 <= d.Length;)
            {
                string id = Encoding.ASCII.GetString(d, i, 4);
                int size = BitConverter.ToInt32(d, i + 4);
                if (id == "fmt ")
                    byteRate = BitConverter.ToInt32(d, i + 16);
                else if (id == "data" && byteRate > 0)
                    return (float)size / byteRate;
                i += 8 + size + (size & 1);
            }
            return 0f;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        static Object Load(string path, Type type)
        {
            GameObject prefab;
            if ((type == typeof(Object) || type == typeof(GameObject)) && s_Prefabs.TryGetValue(path, out prefab))
                return prefab;
            string key = path.ToLowerInvariant() + "|" + type.FullName;
            Object cached;
            if (s_Cache.TryGetValue(key, out cached))
                return cached;
            Object found = null;
            foreach (string file in Files(path))
            {
                found = FromFile(file, type == typeof(Object) ? NaturalType(file) ?? typeof(Object) : type);
                if (found != null)
                    break;
            }
            if (found != null)
                s_Cache[key] = found;
            return found;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = path.Replace('\\', '/').Trim('/') + "/";
            return AllFiles.Where(f => Relative(f).StartsWith(folder, StringComparison.OrdinalIgnoreCase))
                .Select(f => Load<T>(Relative(f))).Where(a => a != null).Distinct().ToArray();
        }

        /// <summary>
        /// Unloads nothing and is already done, unlike Unity, which frees unreferenced assets
        /// asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_Done = true, m_Progress = 1f }; }
    }
}
