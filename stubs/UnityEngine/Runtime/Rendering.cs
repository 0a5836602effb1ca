// Stand-in for the Unity engine: renderers, materials, lights and particles (headless; nothing is
// drawn, the host reads what would be).
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;

        public Material(string name) { _name = name; }
    }

    public class Renderer : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        [SerializeField] internal Material[] m_Materials = new Material[0];

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { m_Materials = new[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return m_Materials.ToArray(); }
            set { m_Materials = value.ToArray(); }
        }
    }

    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightShadows shadows = LightShadows.Soft;
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
    }

    public class ParticleSystem : Component
    {
        internal bool _playing;

        /// <summary>
        /// Play and Stop only flip a flag here; Unity's ParticleSystem also emits and simulates
        /// particles.
        /// </summary>
        public void Play() { _playing = true; }

        public void Stop() { _playing = false; }
    }
}
