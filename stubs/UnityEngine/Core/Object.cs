// Stand-in for UnityEngine.Object (Unity core): base of every engine object; Unity's null rule, Destroy, Instantiate, Find.
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;

        internal bool m_destroyed;
        internal string m_name;
        readonly int m_id = ++s_nextId;

        public string name
        {
            // The base getter returns the stored name even after the object is destroyed, unlike
            // Unity, which throws MissingReferenceException.
            get { return NameOfObject(); }
            set { SetName(value); }
        }

        internal virtual string NameOfObject() { return m_name ?? ""; }
        internal virtual void SetName(string value) { m_name = value; }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() { return m_id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && m_destroyed; }
        public override int GetHashCode() { return m_id; }

        // Unity's null rule: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.m_destroyed;
            bool bNull = ReferenceEquals(b, null) || b.m_destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        public static void Destroy(Object obj, float t = 0f)
        {
            if (obj != null)
            {
                World.ScheduleDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                World.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.RootTransform.gameObject.m_dontDestroyOnLoad = true;
            }
        }

        public static Object Instantiate(Object original) { return World.Instantiate(original, null, false, null, null); }
        public static Object Instantiate(Object original, Transform parent) { return World.Instantiate(original, parent, false, null, null); }
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return World.Instantiate(original, parent, instantiateInWorldSpace, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return World.Instantiate(original, null, false, position, rotation); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return World.Instantiate(original, parent, false, position, rotation); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Object o in World.FindObjects(typeof(T)))
            {
                return (T)o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> result = new List<T>();
            foreach (Object o in World.FindObjects(typeof(T)))
            {
                result.Add((T)o);
            }
            return result.ToArray();
        }
    }
}
