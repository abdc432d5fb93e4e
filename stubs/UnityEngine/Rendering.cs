// Stand-in for Unity's Camera and renderers (nothing is drawn; they keep what they are given), for running the game headless on .NET.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        bool instanced;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// The bounds here are only what was last assigned, an all-zero box at first; Unity's
        /// renderer computes its world bounds from the mesh and transform, so code reading bounds
        /// gets no size from the mesh in this stub.
        /// </summary>
        public Bounds bounds { get; set; }
        public int lightmapIndex { get; set; } = -1;
        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set => sharedMaterials = new[] { value }; }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set { mats = (Material[])value.Clone(); instanced = false; } }

        // The first use of material(s) gives this renderer its own copies, as in Unity.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    for (int i = 0; i < mats.Length; i++) if (mats[i] != null) mats[i] = new Material(mats[i]);
                    instanced = true;
                }
                return (Material[])mats.Clone();
            }
            set { mats = (Material[])value.Clone(); instanced = true; }
        }
        public Material material
        {
            get { var m = materials; return m.Length > 0 ? m[0] : null; }
            set
            {
                if (mats.Length == 0) mats = new Material[1];
                mats[0] = value;
                instanced = true;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> weights = new Dictionary<int, float>();

        public Mesh sharedMesh { get; set; }
        public Bounds localBounds { get; set; }
        public float GetBlendShapeWeight(int index) => weights.TryGetValue(index, out var w) ? w : 0f;
        public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
    }
}
