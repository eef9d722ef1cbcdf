// Stand-in for Unity's art assets (Unity core): Texture(2D), Sprite, Material, Shader, AnimationCurve, Gradient, AssetBundle.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    // No pixels: sizes, names and settings are kept. Each has a parameterless constructor so Resources.Load can make a
    // blank placeholder.
    public class Texture : Object
    {
        public int width { get; set; } = 1;
        public int height { get; set; } = 1;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        static Texture2D s_black;

        public Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The format and mip chain arguments are ignored, where Unity keeps the format on the
        /// texture.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        public static Texture2D blackTexture
        {
            get
            {
                if (s_black == null)
                {
                    s_black = new Texture2D(4, 4) { name = "UnityBlack" };
                }
                return s_black;
            }
        }

        // Takes the size from a PNG or JPEG header; false when the bytes are neither.
        internal bool ReadImageSize(byte[] data)
        {
            if (data == null)
            {
                return false;
            }
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return true;
            }
            for (int i = 2; data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8 && i + 9 < data.Length;)
            {
                int marker = data[i + 1];
                int length = (data[i + 2] << 8) | data[i + 3];
                if (marker >= 0xC0 && marker <= 0xC3)
                {
                    height = (data[i + 5] << 8) | data[i + 6];
                    width = (data[i + 7] << 8) | data[i + 8];
                    return true;
                }
                i += 2 + length;
            }
            return false;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Gives a shader for any name, where Unity gives null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_properties = new Dictionary<string, object>();

        public Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            mainTextureOffset = source.mainTextureOffset;
            renderQueue = source.renderQueue;
            m_properties = new Dictionary<string, object>(source.m_properties);
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public int renderQueue { get; set; } = 2000;

        public void SetFloat(string name, float value) { m_properties[name] = value; }
        public void SetInt(string name, int value) { m_properties[name] = value; }

        /// <summary>
        /// Returns true and sets nothing up, where Unity's activates the pass for later drawing.
        /// </summary>
        public bool SetPass(int pass)
        {
            return true;
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    // Evaluates linearly between keys (Unity uses the keys' tangents); with no keys it is the identity curve.
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys ?? new Keyframe[0];
        }

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return time;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1];
                    Keyframe b = keys[i];
                    float span = b.time - a.time;
                    return span > 0f ? a.value + (b.value - a.value) * (time - a.time) / span : b.value;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    /// <summary>
    /// An empty class here, where Unity's Gradient has color and alpha keys and Evaluate.
    /// </summary>
    [Serializable]
    public class Gradient
    {
    }

    // A bundle file that exists opens; its assets load as blank placeholders of the asked type, named as asked.
    public class AssetBundle : Object
    {
        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                StandIn.Host.WriteLog("Warning: AssetBundle file not found: " + path);
                return null;
            }
            return new AssetBundle { name = Path.GetFileName(path) };
        }

        /// <summary>
        /// The bundle is loaded at once and the request is already done, where Unity's loads in the
        /// background over later frames.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            request.assetBundle = LoadFromFile(path);
            request.m_done = true;
            return request;
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T)LoadAsset(name, typeof(T));
        }

        public Object LoadAsset(string name, Type type)
        {
            // GameObject and component types give null, where Unity can load prefabs of them from
            // a bundle.
            if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null || typeof(Component).IsAssignableFrom(type)
                || type == typeof(GameObject))
            {
                return null;
            }
            Object asset = (Object)Activator.CreateInstance(type);
            asset.name = name;
            return asset;
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            request.asset = LoadAsset(name, type);
            request.m_done = true;
            return request;
        }

        /// <summary>
        /// The argument is ignored, where Unity also destroys the bundle's loaded assets when it is
        /// true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            Destroy(this);
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }
}
