// Stand-in for Unity's Instantiate copying (no public Unity type): hierarchy clone, serialized fields, references remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    internal static partial class World
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so)
                {
                    SendAssetAwake(so);
                }
                return copy;
            }
            GameObject root;
            Deferred++;
            try
            {
                Transform st = source.m_transform;
                Vector3 worldPos = st.position;
                Quaternion worldRot = st.rotation;
                root = CloneTree(source, map);
                foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                {
                    if (pair.Key is Component c && !(c is Transform))
                    {
                        CopyFields(c, pair.Value, map);
                    }
                }
                root.name = source.name + "(Clone)";
                Transform t = root.m_transform;
                if (parent != null)
                {
                    t.AttachRaw(parent);
                }
                if (position.HasValue)
                {
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
                else if (parent == null || worldStays)
                {
                    t.position = worldPos;
                    t.rotation = worldRot;
                }
            }
            finally
            {
                Deferred--;
            }
            if (Deferred == 0 && !root.m_template && root.activeInHierarchy)
            {
                Activate(root);
            }
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject go = new GameObject(source.m_name);
            go.layer = source.layer;
            go.m_activeSelf = source.m_activeSelf;
            go.hideFlags = source.hideFlags;
            map[source] = go;
            Transform st = source.m_transform;
            Transform t = st is RectTransform ? ToRectTransform(go) : go.m_transform;
            t.m_localPosition = st.m_localPosition;
            t.m_localRotation = st.m_localRotation;
            t.m_localScale = st.m_localScale;
            if (st is RectTransform srt)
            {
                ((RectTransform)t).m_sizeDelta = srt.m_sizeDelta;
            }
            map[st] = t;
            foreach (Component c in source.m_components)
            {
                if (c is Transform)
                {
                    continue;
                }
                Component copy = CreateComponent(go, c.GetType());
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).m_enabled = b.m_enabled;
                }
                map[c] = copy;
            }
            foreach (Transform child in st.m_children)
            {
                CloneTree(child.gameObject, map).m_transform.AttachRaw(t);
            }
            return go;
        }

        // Unity's copy: serialized fields of game types, every field of Stubs types; references into the copied hierarchy remapped.
        static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                bool stub = t.Assembly == s_stubs;
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (!stub && !(IsSerializedField(f) && IsSerializableType(f.FieldType)))
                    {
                        continue;
                    }
                    object value = f.GetValue(source);
                    if (value != null)
                    {
                        f.SetValue(target, CopyValue(value, map));
                    }
                    else if (stub || typeof(Object).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(string))
                    {
                        // Null strings and null references are copied as null, and a null
                        // plain-class field keeps whatever the copy's constructor gave it. Unity's
                        // serializer instead turns a null string field into an empty string and a
                        // null [Serializable] class field into a new instance.
                        f.SetValue(target, null);
                    }
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out object mapped) ? mapped : o;
            }
            Type type = value.GetType();
            if (type.IsValueType || value is string)
            {
                return value;
            }
            if (value is Delegate d)
            {
                return RemapDelegate(d, map);
            }
            if (map.TryGetValue(value, out object done))
            {
                return done;
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary copy = (IDictionary)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    copy[entry.Key] = CopyValue(entry.Value, map);
                }
                return copy;
            }
            if (IsSerializableClass(type))
            {
                object copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(type, true)
                    : RuntimeHelpers.GetUninitializedObject(type);
                map[value] = copy;
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }

        // A delegate whose target is in the copied hierarchy (directly or through a closure) is pointed at the copy.
        static Delegate RemapDelegate(Delegate d, Dictionary<object, object> map)
        {
            Delegate[] list = d.GetInvocationList();
            if (list.Length > 1)
            {
                Delegate[] copies = new Delegate[list.Length];
                for (int i = 0; i < list.Length; i++)
                {
                    copies[i] = RemapDelegate(list[i], map);
                }
                return Delegate.Combine(copies);
            }
            object target = d.Target;
            object newTarget = target is Object o ? (map.TryGetValue(o, out object m) ? m : o) : target != null ? CopyClosure(target, map) : null;
            return ReferenceEquals(newTarget, target) ? d : Delegate.CreateDelegate(d.GetType(), newTarget, d.Method);
        }

        static object CopyClosure(object closure, Dictionary<object, object> map)
        {
            Type type = closure.GetType();
            if (!type.IsDefined(typeof(CompilerGeneratedAttribute), false))
            {
                return closure;
            }
            if (map.TryGetValue(closure, out object done))
            {
                return done;
            }
            object copy = RuntimeHelpers.GetUninitializedObject(type);
            map[closure] = copy;
            bool changed = false;
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                object value = f.GetValue(closure);
                object mapped = value is Object o ? (map.TryGetValue(o, out object m) ? m : o) : value != null ? CopyClosure(value, map) : null;
                changed |= !ReferenceEquals(value, mapped);
                f.SetValue(copy, mapped);
            }
            if (!changed)
            {
                map[closure] = closure;
                return closure;
            }
            return copy;
        }

        internal static bool IsSerializedField(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || HasAttribute(f, "SerializeField"));
        }

        static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializableType(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type item = t.GetGenericArguments()[0];
                return !item.IsArray && !(item.IsGenericType && item.GetGenericTypeDefinition() == typeof(List<>)) && IsSerializableType(item);
            }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface)
            {
                return false;
            }
            return t.Assembly == s_stubs || IsSerializableClass(t);
        }

        // A plain class copied by value: [Serializable] (not a System type), or a Stubs class such as UnityEvent, per instance as in Unity.
        static bool IsSerializableClass(Type t)
        {
            if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal) || typeof(Delegate).IsAssignableFrom(t))
            {
                return false;
            }
            for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
            {
                if (b.IsDefined(typeof(SerializableAttribute), false) || b.Assembly == s_stubs)
                {
                    return true;
                }
            }
            return false;
        }

        static bool HasAttribute(MemberInfo member, string name)
        {
            foreach (object a in member.GetCustomAttributes(true))
            {
                string n = a.GetType().Name;
                if (n == name || n == name + "Attribute")
                {
                    return true;
                }
            }
            return false;
        }
    }
}
