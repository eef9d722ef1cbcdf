// Stand-in for the DeltaDNA SDK (DeltaDNA: DDNA, GameEvent, Transaction, Product, ClientInfo, Logger): no collection server;
// recorded events are printed.
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace DeltaDNA
{
    public static class Logger
    {
        public enum Level
        {
            DEBUG,
            INFO,
            WARN,
            ERROR
        }
    }

    public static class ClientInfo
    {
        public static string DeviceName { get { return SystemInfo.deviceModel; } }
    }

    public class DDNA
    {
        static DDNA s_instance;

        static DDNA()
        {
            StandIn.Host.OnReset += () => s_instance = null;
        }

        public static DDNA Instance { get { return s_instance ?? (s_instance = new DDNA()); } }

        public bool HasStarted { get; private set; }
        public string ClientVersion { get; set; }

        /// <summary>
        /// The level is ignored here. The SDK filters its own log output by it, but this stub
        /// prints every recorded event.
        /// </summary>
        public void SetLoggingLevel(Logger.Level level)
        {
        }

        /// <summary>
        /// The environment key and both URLs are ignored and never checked. The SDK uses them to
        /// reach its collect and engage servers.
        /// </summary>
        public void StartSDK(string envKey, string collectURL, string engageURL, string userID)
        {
            HasStarted = true;
            StandIn.Host.WriteLog("[DeltaDNA] started for user " + userID + " (client version " + ClientVersion + ")");
        }

        public void RecordEvent(GameEvent gameEvent)
        {
            StandIn.Host.WriteLog("[DeltaDNA] " + gameEvent.Name + " " + JsonConvert.SerializeObject(gameEvent.AsDictionary()["eventParams"]));
        }
    }

    public class GameEvent
    {
        readonly Dictionary<string, object> m_params = new Dictionary<string, object>();

        public string Name { get; private set; }

        public GameEvent(string name)
        {
            Name = name;
        }

        public GameEvent AddParam(string key, object value)
        {
            m_params[key] = value is Product p ? p.AsDictionary() : value;
            return this;
        }

        public Dictionary<string, object> AsDictionary()
        {
            return new Dictionary<string, object>
            {
                { "eventName", Name },
                { "eventParams", new Dictionary<string, object>(m_params) }
            };
        }
    }

    public class Transaction : GameEvent
    {
        public Transaction(string name, string type, Product productsReceived, Product productsSpent) : base("transaction")
        {
            AddParam("transactionName", name);
            AddParam("transactionType", type);
            AddParam("productsReceived", productsReceived);
            AddParam("productsSpent", productsSpent);
        }

        public Transaction SetProductId(string productId)
        {
            AddParam("productID", productId);
            return this;
        }

        public Transaction SetServer(string server)
        {
            AddParam("transactionServer", server);
            return this;
        }
    }

    public class Product
    {
        readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        public Product SetRealCurrency(string type, int amount)
        {
            m_values["realCurrency"] = new Dictionary<string, object> { { "realCurrencyType", type }, { "realCurrencyAmount", amount } };
            return this;
        }

        public Product AddVirtualCurrency(string name, string type, int amount)
        {
            List("virtualCurrencies").Add(new Dictionary<string, object>
            {
                { "virtualCurrency", new Dictionary<string, object> { { "virtualCurrencyName", name }, { "virtualCurrencyType", type }, { "virtualCurrencyAmount", amount } } }
            });
            return this;
        }

        public Product AddItem(string name, string type, int amount)
        {
            List("items").Add(new Dictionary<string, object>
            {
                { "item", new Dictionary<string, object> { { "itemName", name }, { "itemType", type }, { "itemAmount", amount } } }
            });
            return this;
        }

        internal Dictionary<string, object> AsDictionary()
        {
            return new Dictionary<string, object>(m_values);
        }

        List<object> List(string key)
        {
            object list;
            if (!m_values.TryGetValue(key, out list))
            {
                list = new List<object>();
                m_values[key] = list;
            }
            return (List<object>)list;
        }
    }
}
