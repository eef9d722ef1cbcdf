// Stand-in for UnityEngine.Renderer, Sprite/Mesh/Line/ParticleSystemRenderer, TextMesh, SortingLayer (Unity core): nothing drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_instance;

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public Material[] sharedMaterials { get; set; } = new Material[0];

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            // Setting a value replaces the whole array with that one material, so a renderer with
            // several materials keeps only it, also through material, whose getter assigns its
            // instance this way; in Unity, setting sharedMaterial or reading material changes only
            // the first slot.
            set { sharedMaterials = new[] { value }; }
        }

        // Unity gives the renderer its own copy of the shared material on first use.
        public Material material
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = sharedMaterial != null ? new Material(sharedMaterial) : new Material();
                    m_instance.name = (sharedMaterial != null ? sharedMaterial.name : "Default-Material") + " (Instance)";
                    sharedMaterial = m_instance;
                }
                return m_instance;
            }
            set
            {
                m_instance = value;
                sharedMaterial = value;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_positions = new Vector3[0];

        public bool useWorldSpace { get; set; } = true;
        public Gradient colorGradient { get; set; } = new Gradient();

        public int positionCount
        {
            get { return m_positions.Length; }
            set { Array.Resize(ref m_positions, Math.Max(0, value)); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_positions[index] = position;
        }

        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, m_positions, Math.Min(positions.Length, m_positions.Length));
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    // The game uses SortingLayer as a component that puts the renderers under its object on a named sorting layer.
    public class SortingLayer : Component
    {
        string m_name = "Default";

        public string sortingLayerName
        {
            get { return m_name; }
            set
            {
                m_name = value;
                foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
                {
                    renderer.sortingLayerName = value;
                }
            }
        }
    }
}
