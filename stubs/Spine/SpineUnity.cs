// Stand-in for spine-unity (namespace Spine.Unity: AtlasAsset, SkeletonDataAsset, SkeletonRenderer, SkeletonAnimation,
// SkeletonAnimator, SkeletonGraphic): no drawing; the components hold the skeleton and advance its AnimationState each frame.
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
    public class AtlasAsset : ScriptableObject
    {
        public TextAsset atlasFile;
        public Material[] materials;

        public static AtlasAsset CreateRuntimeInstance(TextAsset atlasText, Texture2D[] textures, Material materialPropertySource, bool initialize)
        {
            Material[] materials = new Material[textures != null ? textures.Length : 0];
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i] = new Material(materialPropertySource);
                materials[i].mainTexture = textures[i];
            }
            return CreateRuntimeInstance(atlasText, materials, initialize);
        }

        public static AtlasAsset CreateRuntimeInstance(TextAsset atlasText, Material[] materials, bool initialize)
        {
            // The initialize argument is ignored and the atlas text is never read, while
            // spine-unity loads the atlas when initialize is true.
            AtlasAsset atlas = CreateInstance<AtlasAsset>();
            atlas.atlasFile = atlasText;
            atlas.materials = materials;
            return atlas;
        }
    }

    public class SkeletonDataAsset : ScriptableObject
    {
        public AtlasAsset[] atlasAssets;
        public TextAsset skeletonJSON;
        public float scale = 0.01f;

        SkeletonData m_data;

        public static SkeletonDataAsset CreateRuntimeInstance(TextAsset skeletonDataFile, AtlasAsset atlasAsset, bool initialize, float scale = 0.01f)
        {
            SkeletonDataAsset asset = CreateInstance<SkeletonDataAsset>();
            asset.atlasAssets = new[] { atlasAsset };
            asset.skeletonJSON = skeletonDataFile;
            asset.scale = scale;
            if (initialize)
            {
                asset.GetSkeletonData(true);
            }
            return asset;
        }

        public SkeletonData GetSkeletonData(bool quiet)
        {
            // quiet and scale have no effect, and with no JSON this gives empty data, while
            // spine-unity logs an error (unless quiet) and returns null.
            if (m_data == null)
            {
                m_data = SkeletonData.FromJson(skeletonJSON != null ? skeletonJSON.text : null);
            }
            return m_data;
        }
    }

    public class SkeletonRenderer : MonoBehaviour
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;
        public Skeleton skeleton;

        SkeletonDataAsset m_initializedWith;
        bool m_initialized;

        // A new object named "New Spine GameObject" with a MeshRenderer and the component (plus an Animator for SkeletonAnimator).
        public static T NewSpineGameObject<T>(SkeletonDataAsset skeletonDataAsset) where T : SkeletonRenderer
        {
            GameObject go = new GameObject("New Spine GameObject");
            // Unlike spine-unity, which also adds a MeshFilter, only a MeshRenderer is added.
            go.AddComponent<MeshRenderer>();
            if (typeof(SkeletonAnimator).IsAssignableFrom(typeof(T)))
            {
                go.AddComponent<Animator>();
            }
            T c = go.AddComponent<T>();
            c.skeletonDataAsset = skeletonDataAsset;
            c.Initialize(false);
            return c;
        }

        public virtual void Initialize(bool overwrite)
        {
            if (m_initialized && !overwrite && m_initializedWith == skeletonDataAsset)
            {
                return;
            }
            m_initialized = true;
            m_initializedWith = skeletonDataAsset;
            SkeletonData data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : new SkeletonData();
            skeleton = new Skeleton(data);
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default")
            {
                skeleton.SetSkin(initialSkinName);
            }
            OnInitialized(data);
        }

        internal virtual void OnInitialized(SkeletonData data)
        {
        }

        // A copy made by Instantiate builds its own skeleton, as Unity leaves runtime fields empty in a copy.
        protected virtual void Awake()
        {
            m_initialized = false;
            Initialize(false);
        }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        public AnimationState state;

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return state;
            }
        }

        public static SkeletonAnimation NewSkeletonAnimationGameObject(SkeletonDataAsset skeletonDataAsset)
        {
            return NewSpineGameObject<SkeletonAnimation>(skeletonDataAsset);
        }

        internal override void OnInitialized(SkeletonData data)
        {
            // The same AnimationState lives on (keeping its listeners); it only takes the new data.
            if (state == null)
            {
                state = new AnimationState(data);
            }
            else
            {
                state.Data = data;
            }
        }

        protected override void Awake()
        {
            state = null;
            base.Awake();
        }

        void Update()
        {
            Initialize(false);
            state.Update(Time.deltaTime);
        }
    }

    // Driven by a Mecanim Animator in Unity; here it only holds the skeleton.
    public class SkeletonAnimator : SkeletonRenderer
    {
    }

    public class SkeletonGraphic : Graphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        public string initialSkinName;

        SkeletonDataAsset m_initializedWith;
        bool m_initialized;
        Skeleton m_skeleton;
        AnimationState m_state;
        int m_ownerId;

        public Skeleton Skeleton
        {
            get
            {
                Initialize(false);
                return m_skeleton;
            }
        }

        public SkeletonData SkeletonData
        {
            get
            {
                Initialize(false);
                return m_state.Data;
            }
        }

        public AnimationState AnimationState
        {
            get
            {
                Initialize(false);
                return m_state;
            }
        }

        public void Initialize(bool overwrite)
        {
            // A copy made by Instantiate builds its own skeleton, as Unity leaves runtime fields empty in a copy.
            if (m_ownerId != GetInstanceID())
            {
                m_ownerId = GetInstanceID();
                m_initialized = false;
                m_state = null;
            }
            if (m_initialized && !overwrite && m_initializedWith == skeletonDataAsset && m_state != null)
            {
                return;
            }
            m_initialized = true;
            m_initializedWith = skeletonDataAsset;
            SkeletonData data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : new SkeletonData();
            m_skeleton = new Skeleton(data);
            if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default")
            {
                m_skeleton.SetSkin(initialSkinName);
            }
            if (m_state == null)
            {
                m_state = new AnimationState(data);
            }
            else
            {
                m_state.Data = data;
            }
        }

        void Update()
        {
            Initialize(false);
            m_state.Update(Time.deltaTime);
        }
    }
}
