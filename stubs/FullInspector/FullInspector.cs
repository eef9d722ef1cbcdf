// Stand-in for FullInspector (FullInspector: BaseBehavior, BaseScriptableObject, fiSettings, fiSettingsProcessor,
// JsonNetSerializer, SerializationHelpers): no inspector; the serialization helpers hand on to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace FullInspector
{
    public class BaseBehavior : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }
    }

    public class BaseScriptableObject : ScriptableObject
    {
    }

    public static class fiSettings
    {
        public static string RootDirectory = "Assets/FullInspector2/";
    }

    public interface fiSettingsProcessor
    {
        void Process();
    }

    public abstract class BaseSerializer
    {
        internal abstract string Serialize(Type storageType, object value);
        internal abstract object Deserialize(Type storageType, string serializedState);
    }

    // Json.NET with FullInspector's settings: "$type" written where the runtime type differs from the declared one.
    public class JsonNetSerializer : BaseSerializer
    {
        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, ContractResolver = new UnityValueResolver() };

        // Unity's value types (Vector2, Vector3, Color…) as Unity serializes them: their public fields only, not computed
        // properties such as Vector2.normalized (which would loop).
        class UnityValueResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                IList<JsonProperty> properties = base.CreateProperties(type, memberSerialization);
                if (type.IsValueType && type.Namespace == "UnityEngine")
                {
                    return properties.Where(p => type.GetField(p.UnderlyingName, BindingFlags.Public | BindingFlags.Instance) != null).ToList();
                }
                return properties;
            }
        }

        internal override string Serialize(Type storageType, object value)
        {
            return JsonConvert.SerializeObject(value, storageType, s_settings);
        }

        internal override object Deserialize(Type storageType, string serializedState)
        {
            return JsonConvert.DeserializeObject(serializedState, storageType, s_settings);
        }
    }

    public static class SerializationHelpers
    {
        public static T DeserializeFromContent<T, TSerializer>(string content) where TSerializer : BaseSerializer, new()
        {
            return (T)new TSerializer().Deserialize(typeof(T), content);
        }

        public static string SerializeToContent<T, TSerializer>(T value) where TSerializer : BaseSerializer, new()
        {
            return new TSerializer().Serialize(typeof(T), value);
        }
    }
}
