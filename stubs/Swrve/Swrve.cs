// Stand-in for the Swrve Unity SDK (SwrveComponent, SwrveSDK, SwrveConfig, SwrveLog, IapRewards, the listener classes,
// SwrveUnity.AndroidChannel, SwrveUnity.Helpers.SwrveHelper, SwrveUnity.Messaging.SwrveBaseMessage,
// SwrveUnity.ResourceManager): events are printed; no campaigns (GetBaseMessage finds none). The user resources are the
// game's remote constants, served from a local JSON file {"resourceId": {"attribute": "value", ...}, ...}: the file named by
// the setting LANNODEX_SWRVE_RESOURCES, else <Host.ResourcesPath>/SwrveResources.json if it exists, else none. They are loaded
// by Init, and ResourcesUpdatedCallback is called the next frame.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SwrveUnity;
using SwrveUnity.Messaging;
using SwrveUnity.ResourceManager;
using UnityEngine;

namespace SwrveUnity
{
    public class AndroidChannel
    {
        public enum ImportanceLevel
        {
            Default,
            High,
            Low,
            Max,
            Min,
            None
        }

        readonly string m_id;
        readonly string m_name;
        readonly ImportanceLevel m_importance;

        public AndroidChannel(string id, string name, ImportanceLevel importance)
        {
            m_id = id;
            m_name = name;
            m_importance = importance;
        }
    }
}

namespace SwrveUnity.Helpers
{
    public static class SwrveHelper
    {
        // Fisher-Yates with UnityEngine.Random, so runs repeat.
        public static void Shuffle<T>(this IList<T> list)
        {
            if (list == null)
            {
                return;
            }
            for (int n = list.Count - 1; n > 0; n--)
            {
                int k = UnityEngine.Random.Range(0, n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
}

namespace SwrveUnity.Messaging
{
    public class SwrveBaseMessage
    {
    }
}

namespace SwrveUnity.ResourceManager
{
    public class SwrveResource
    {
        public Dictionary<string, string> Attributes { get; private set; }

        public SwrveResource(Dictionary<string, string> attributes)
        {
            Attributes = attributes;
        }

        internal T GetAttribute<T>(string attributeName, T defaultValue)
        {
            string value;
            if (Attributes.TryGetValue(attributeName, out value) && value != null)
            {
                try
                {
                    return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
            return defaultValue;
        }
    }

    public class SwrveResourceManager
    {
        public Dictionary<string, SwrveResource> UserResources { get; private set; }

        public SwrveResourceManager()
        {
            UserResources = new Dictionary<string, SwrveResource>();
        }

        public SwrveResource GetResource(string resourceId)
        {
            SwrveResource resource;
            return UserResources.TryGetValue(resourceId, out resource) ? resource : null;
        }

        public T GetResourceAttribute<T>(string resourceId, string attributeName, T defaultValue)
        {
            SwrveResource resource = GetResource(resourceId);
            return resource != null ? resource.GetAttribute(attributeName, defaultValue) : defaultValue;
        }

        internal void Load()
        {
            UserResources.Clear();
            string path = StandIn.Host.Setting("LANNODEX_SWRVE_RESOURCES");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(StandIn.Host.ResourcesPath, "SwrveResources.json");
                if (!File.Exists(path))
                {
                    return;
                }
            }
            // attribute values are strings, as Swrve sends them (no date conversion)
            JObject root = (JObject)JToken.ReadFrom(new JsonTextReader(new StringReader(File.ReadAllText(path))) { DateParseHandling = DateParseHandling.None });
            foreach (JProperty resource in root.Properties())
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                foreach (JProperty attribute in ((JObject)resource.Value).Properties())
                {
                    attributes[attribute.Name] = attribute.Value.Type == JTokenType.String ? (string)attribute.Value
                        : attribute.Value.ToString(Formatting.None);
                }
                UserResources[resource.Name] = new SwrveResource(attributes);
            }
        }
    }
}

public class SwrveConfig
{
    public string UserId;
    public string AppStore;
    public string EventsServer;
    public string ContentServer;
    public string GCMSenderId;
    public string GCMPushNotificationTitle;
    public bool PushNotificationEnabled;
    public AndroidChannel DefaultAndroidChannel;
}

public static class SwrveLog
{
    public enum LogLevel
    {
        Verbose,
        Info,
        Warning,
        Error,
        Disabled
    }

    public static LogLevel Level = LogLevel.Verbose;
}

public class IapRewards
{
    readonly Dictionary<string, long> m_currencies = new Dictionary<string, long>();

    public IapRewards(string currencyName, long amount)
    {
        m_currencies[currencyName] = amount;
    }

    public override string ToString()
    {
        return JsonConvert.SerializeObject(m_currencies);
    }
}

// The game's hooks for Swrve in-app messages, message buttons and push notifications (no campaigns reach them here).
public class SwrveMessageListener
{
}

public class SwrveButtonListener
{
}

public class SwrvePushNotificationListener
{
}

public class SwrveSDK
{
    SwrveConfig m_config = new SwrveConfig();

    public Action ResourcesUpdatedCallback;
    public SwrveMessageListener GlobalMessageListener;
    public SwrveButtonListener GlobalCustomButtonListener;
    public SwrvePushNotificationListener PushNotificationListener;

    public SwrveResourceManager ResourceManager { get; private set; }
    public string UserId { get { return m_config.UserId; } }

    public SwrveSDK()
    {
        ResourceManager = new SwrveResourceManager();
    }

    internal void Init(int appId, string apiKey, SwrveConfig config)
    {
        m_config = config;
        ResourceManager.Load();
        StandIn.Later.Call(() => ResourcesUpdatedCallback?.Invoke());
    }

    public void NamedEvent(string name, Dictionary<string, string> payload = null)
    {
        Print("event " + name + (payload != null ? " " + JsonConvert.SerializeObject(payload) : string.Empty));
    }

    public void UserUpdate(Dictionary<string, string> attributes)
    {
        Print("user update " + JsonConvert.SerializeObject(attributes));
    }

    public void Purchase(string item, string currency, int cost, int quantity)
    {
        Print("purchase " + quantity + " x " + item + " for " + cost + " " + currency);
    }

    public void IapGooglePlay(string productId, double productPrice, string currency, IapRewards rewards, string purchaseData, string dataSignature)
    {
        Print("iap " + productId + " " + productPrice + " " + currency + " rewards " + rewards);
    }

    // No in-app message campaigns in the stand-in.
    public SwrveBaseMessage GetBaseMessage(string eventName, IDictionary<string, string> payload = null)
    {
        return null;
    }

    static void Print(string line)
    {
        StandIn.Host.WriteLog("[Swrve] " + line);
    }
}

public class SwrveComponent : MonoBehaviour
{
    static SwrveComponent s_instance;

    public SwrveConfig Config = new SwrveConfig();
    public SwrveSDK SDK = new SwrveSDK();

    static SwrveComponent()
    {
        StandIn.Host.OnReset += () => s_instance = null;
    }

    // The component in the scene (found when asked for before its Awake ran).
    public static SwrveComponent Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<SwrveComponent>();
            }
            return s_instance;
        }
    }

    void Awake()
    {
        if (s_instance == null)
        {
            s_instance = this;
        }
    }

    public void Init(int appId, string apiKey)
    {
        s_instance = this;
        SDK.Init(appId, apiKey, Config);
    }
}
