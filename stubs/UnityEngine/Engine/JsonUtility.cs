// Stand-in for UnityEngine.JsonUtility (Unity core): Newtonsoft.Json with Unity's field rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    // Public and [SerializeField] instance fields (base classes too), no properties, no [NonSerialized], only serializable
    // types; engine object references are skipped; null strings and lists are written empty, as Unity writes them.
    public static class JsonUtility
    {
        static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            EqualityComparer = ReferenceEqualityComparer.Instance,
            TypeNameHandling = TypeNameHandling.None
        };

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            JsonSerializer serializer = JsonSerializer.Create(s_settings);
            StringWriter text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                writer.Indentation = 4;
                serializer.Serialize(writer, obj, obj.GetType());
            }
            return text.ToString();
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            return JsonConvert.DeserializeObject(json, type, s_settings);
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
        }

        sealed class UnityFieldResolver : DefaultContractResolver
        {
            static readonly Assembly s_engine = typeof(Object).Assembly;

            protected override JsonContract CreateContract(Type objectType)
            {
                // Engine objects (ScriptableObject, MonoBehaviour) are plain field bags here, even if enumerable.
                if (typeof(Object).IsAssignableFrom(objectType))
                {
                    // FromJson can therefore build MonoBehaviour and ScriptableObject types here,
                    // where Unity accepts them only through FromJsonOverwrite.
                    return CreateObjectContract(objectType);
                }
                return base.CreateContract(objectType);
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                List<MemberInfo> members = new List<MemberInfo>();
                HashSet<string> names = new HashSet<string>();
                bool engineStruct = objectType.IsValueType && objectType.Assembly == s_engine && objectType.Namespace == "UnityEngine";
                for (Type t = objectType; t != null && t != typeof(object) && !IsEngineBase(t); t = t.BaseType)
                {
                    List<MemberInfo> level = new List<MemberInfo>();
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsNotSerialized || !names.Add(f.Name))
                        {
                            continue;
                        }
                        if ((engineStruct || f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                        {
                            level.Add(f);
                        }
                    }
                    members.InsertRange(0, level);   // base class fields first, as Unity writes them
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                FieldInfo field = (FieldInfo)member;
                if (field.DeclaringType.Assembly == s_engine && field.DeclaringType.IsValueType
                    && field.DeclaringType.Namespace == "UnityEngine" && field.Name.StartsWith("m_", StringComparison.Ordinal))
                {
                    property.PropertyName = field.Name.Substring(2);   // Rect's m_x -> "x"
                }
                property.Readable = true;
                property.Writable = true;
                property.ValueProvider = new EmptyForNull(property.ValueProvider, field.FieldType);
                return property;
            }

            // UnityEngine.Object, Component, MonoBehaviour, ScriptableObject...: their own state is not data.
            static bool IsEngineBase(Type t)
            {
                return t.Assembly == s_engine && t.Namespace == "UnityEngine" && typeof(Object).IsAssignableFrom(t);
            }

            static bool IsSerializable(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string))
                {
                    return true;
                }
                if (t.IsArray)
                {
                    return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
                }
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return IsElement(t.GetGenericArguments()[0]);
                }
                // Unity writes an engine object reference as an instanceID object; here such a
                // field is left out.
                if (typeof(Object).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t))
                {
                    return false;
                }
                if (t.Assembly == s_engine && t.IsValueType)
                {
                    return true;   // Vector2, Vector3, Color, Rect...
                }
                return t.IsDefined(typeof(SerializableAttribute), false) && !typeof(IEnumerable).IsAssignableFrom(t)
                    && t.Namespace != "System" && (t.Namespace == null || !t.Namespace.StartsWith("System.", StringComparison.Ordinal));
            }

            static bool IsElement(Type t)
            {
                return !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializable(t);
            }
        }

        // Unity writes a null string as "" and a null array or list as [].
        sealed class EmptyForNull : IValueProvider
        {
            readonly IValueProvider m_inner;
            readonly Type m_type;

            public EmptyForNull(IValueProvider inner, Type type)
            {
                m_inner = inner;
                m_type = type;
            }

            public object GetValue(object target)
            {
                object value = m_inner.GetValue(target);
                if (value != null)
                {
                    return value;
                }
                if (m_type == typeof(string))
                {
                    return "";
                }
                if (m_type.IsArray)
                {
                    return Array.CreateInstance(m_type.GetElementType(), 0);
                }
                if (m_type.IsGenericType && m_type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    return Activator.CreateInstance(m_type);
                }
                // A null field of a [Serializable] class is written as null here, where Unity has
                // no null for such fields and writes a default instance.
                return null;
            }

            public void SetValue(object target, object value)
            {
                m_inner.SetValue(target, value);
            }
        }
    }
}
