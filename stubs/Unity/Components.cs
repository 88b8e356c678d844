// Stand-in for Unity's built-in components: Camera (orthographic conversions from its transform and
// orthographicSize), Renderer/MeshRenderer and MeshFilter (per-object material and mesh copies, as Unity
// makes them on first access), Animator (keeps the state it was told to play) and AudioSource (plays for
// its clip's length in game time, for ever when looping). Nothing is drawn and nothing is heard.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;

        public static Camera main
        {
            get
            {
                var cams = Runtime.ActiveComponents().OfType<Camera>().Where(c => c.enabled).ToList();
                // With no enabled camera tagged MainCamera, this stub falls back to the first
                // enabled camera of any tag, where Unity's Camera.main gives null.
                return cams.FirstOrDefault(c => c.gameObject.tag == "MainCamera") ?? cams.FirstOrDefault();
            }
        }

        /// <summary>
        /// Always uses the orthographic projection, whatever `orthographic` holds, so a camera set
        /// to perspective gets wrong points here, unlike Unity, which projects through the
        /// perspective frustum.
        /// </summary>
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            float aspect = Screen.width / (float)Screen.height;
            return transform.position
                + transform.right * ((v.x - 0.5f) * 2f * orthographicSize * aspect)
                + transform.up * ((v.y - 0.5f) * 2f * orthographicSize)
                + transform.forward * v.z;
        }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            return ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, p.z));
        }

        public Vector3 ViewportToScreenPoint(Vector3 v)
        {
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_Instanced;

        public bool enabled = true;

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { m_Materials = new[] { value }; m_Instanced = false; }
        }

        public Material material
        {
            get { return materials.FirstOrDefault(); }
            set { m_Materials = new[] { value }; m_Instanced = true; }
        }

        public Material[] materials
        {
            get
            {
                if (!m_Instanced)
                {
                    m_Materials = m_Materials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                    m_Instanced = true;
                }
                return m_Materials;
            }
        }

        internal override void OnCloned()
        {
            m_Instanced = false;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Instanced;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; m_Instanced = false; }
        }

        public Mesh mesh
        {
            get
            {
                if (!m_Instanced && m_Mesh != null)
                {
                    // The copy carries only vertices and triangles, so normals, UVs and any other
                    // data are lost, where Unity's mesh getter duplicates the whole mesh.
                    m_Mesh = new Mesh { name = m_Mesh.name + " Instance", vertices = m_Mesh.vertices, triangles = m_Mesh.triangles };
                    m_Instanced = true;
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }

        internal override void OnCloned()
        {
            m_Instanced = false;
        }
    }

    public class Animator : Behaviour
    {
        internal string m_State;

        public void Rebind() { m_State = null; }
        public void Play(string stateName) { m_State = stateName; }
    }

    public class AudioSource : Behaviour
    {
        bool m_Playing;
        bool m_Paused;
        float m_Start;
        float m_Elapsed;

        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public bool mute;

        public bool isPlaying
        {
            get { return m_Playing && !m_Paused && clip != null && (loop || Time.time - m_Start < clip.length); }
        }

        public void Play()
        {
            m_Playing = clip != null;
            m_Paused = false;
            m_Start = Time.time;
        }

        public void Pause()
        {
            if (!isPlaying)
                return;
            m_Paused = true;
            m_Elapsed = Time.time - m_Start;
        }

        public void UnPause()
        {
            if (!m_Paused)
                return;
            m_Paused = false;
            m_Start = Time.time - m_Elapsed;
        }

        public void Stop()
        {
            m_Playing = false;
            m_Paused = false;
        }
    }
}
