// Stand-in for the Swrve Unity SDK (SwrveComponent, SwrveSDK, SwrveConfig, SwrveLog, IapRewards, the listener classes,
// SwrveUnity.AndroidChannel, SwrveUnity.Helpers.SwrveHelper, SwrveUnity.Messaging.SwrveBaseMessage,
// SwrveUnity.ResourceManager, the listener interfaces): events are printed. The user resources are the game's remote
// constants, served from a local JSON file {"resourceId": {"attribute": "value", ...}, ...}: the file named by the setting
// LANNODEX_SWRVE_RESOURCES, else <Host.ResourcesPath>/SwrveResources.json if it exists, else none. They are loaded by Init,
// and ResourcesUpdatedCallback is called the next frame.
// In-app message campaigns come the same way from {"trigger event": {"button name": "custom action", ...}, ...}: the file
// named by LANNODEX_SWRVE_CAMPAIGNS, else <Host.ResourcesPath>/SwrveCampaigns.json if it exists, else none. GetBaseMessage
// finds a campaign by its trigger; NamedEvent of a trigger shows its message the next frame (an object "SwrveMessage" with
// one button a name, under the SwrveComponent) and tells GlobalMessageListener; a button closes the message (OnDismiss),
// then hands its action, if any, to GlobalCustomButtonListener, as Swrve's custom buttons do.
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
        public string Trigger { get; internal set; }
        internal List<KeyValuePair<string, string>> Buttons = new List<KeyValuePair<string, string>>();
    }

    public class SwrveMessageFormat
    {
        public SwrveBaseMessage Message { get; internal set; }
    }

    public interface ISwrveMessageListener
    {
        void OnShow(SwrveMessageFormat format);
        void OnDismiss(SwrveMessageFormat format);
    }

    public interface ISwrveCustomButtonListener
    {
        void OnAction(string customAction);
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
            JObject root = ReadFile("LANNODEX_SWRVE_RESOURCES", "SwrveResources.json");
            if (root == null)
            {
                return;
            }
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

        // The file named by the setting, else <Resources>/<fallback> if it exists; null if none.
        internal static JObject ReadFile(string setting, string fallback)
        {
            string path = StandIn.Host.Setting(setting);
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(StandIn.Host.ResourcesPath, fallback);
                if (!File.Exists(path))
                {
                    return null;
                }
            }
            // attribute values are strings, as Swrve sends them (no date conversion)
            return (JObject)JToken.ReadFrom(new JsonTextReader(new StringReader(File.ReadAllText(path))) { DateParseHandling = DateParseHandling.None });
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

// The game's hook for Swrve push notifications (no pushes reach it here).
public class SwrvePushNotificationListener
{
}

public class SwrveSDK
{
    SwrveConfig m_config = new SwrveConfig();

    public Action ResourcesUpdatedCallback;
    public ISwrveMessageListener GlobalMessageListener;
    public ISwrveCustomButtonListener GlobalCustomButtonListener;
    public SwrvePushNotificationListener PushNotificationListener;

    public SwrveResourceManager ResourceManager { get; private set; }
    public string UserId { get { return m_config.UserId; } }

    public SwrveSDK()
    {
        ResourceManager = new SwrveResourceManager();
    }

    readonly Dictionary<string, SwrveBaseMessage> m_campaigns = new Dictionary<string, SwrveBaseMessage>();
    Transform m_messageParent;

    internal void Init(int appId, string apiKey, SwrveConfig config, Transform messageParent)
    {
        m_config = config;
        m_messageParent = messageParent;
        ResourceManager.Load();
        LoadCampaigns();
        StandIn.Later.Call(() => ResourcesUpdatedCallback?.Invoke());
    }

    void LoadCampaigns()
    {
        m_campaigns.Clear();
        JObject root = SwrveResourceManager.ReadFile("LANNODEX_SWRVE_CAMPAIGNS", "SwrveCampaigns.json");
        if (root == null)
        {
            return;
        }
        foreach (JProperty campaign in root.Properties())
        {
            SwrveBaseMessage message = new SwrveBaseMessage { Trigger = campaign.Name };
            foreach (JProperty button in ((JObject)campaign.Value).Properties())
            {
                message.Buttons.Add(new KeyValuePair<string, string>(button.Name, (string)button.Value));
            }
            m_campaigns[campaign.Name] = message;
        }
    }

    public void NamedEvent(string name, Dictionary<string, string> payload = null)
    {
        Print("event " + name + (payload != null ? " " + JsonConvert.SerializeObject(payload) : string.Empty));
        SwrveBaseMessage message = GetBaseMessage(name, payload);
        if (message != null)
        {
            StandIn.Later.Call(() => Show(message));
        }
    }

    void Show(SwrveBaseMessage message)
    {
        SwrveMessageFormat format = new SwrveMessageFormat { Message = message };
        GameObject go = new GameObject("SwrveMessage");
        if (m_messageParent != null)
        {
            go.transform.SetParent(m_messageParent, false);
        }
        foreach (KeyValuePair<string, string> button in message.Buttons)
        {
            string action = button.Value;
            GameObject child = new GameObject(button.Key);
            child.transform.SetParent(go.transform, false);
            child.AddComponent<UnityEngine.UI.Image>();
            child.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
            {
                UnityEngine.Object.Destroy(go);
                Print("message " + message.Trigger + " closed by " + child.name);
                GlobalMessageListener?.OnDismiss(format);
                if (!string.IsNullOrEmpty(action))
                {
                    GlobalCustomButtonListener?.OnAction(action);
                }
            });
        }
        Print("message " + message.Trigger + " shown");
        GlobalMessageListener?.OnShow(format);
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

    // The campaign triggered by that event, if the campaigns file holds one.
    public SwrveBaseMessage GetBaseMessage(string eventName, IDictionary<string, string> payload = null)
    {
        SwrveBaseMessage message;
        return eventName != null && m_campaigns.TryGetValue(eventName, out message) ? message : null;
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
        SDK.Init(appId, apiKey, Config, transform);
    }
}
