// Stand-in for Unity's native object world (no public Unity type): live objects, messages by name, builders, Instantiate copying, the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    internal static partial class World
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_stubs = typeof(World).Assembly;

        internal static readonly List<GameObject> Roots = new List<GameObject>();        // live roots (scene and DontDestroyOnLoad)
        internal static readonly List<Component> Components = new List<Component>();    // live components in creation order
        internal static int Deferred;             // > 0: Awake/OnEnable held back (a builder runs or a copy is made)
        internal static bool BuildingTemplate;    // objects made now belong to a prefab template
        internal static List<GameObject> Built;   // objects made by the running builder
        internal static GameObject ConstructingFor;
        internal static bool InEndOfFrame;
        internal static (string name, AsyncOperation op)? PendingScene;
        internal static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        internal static readonly List<string> SceneOrder = new List<string>();
        internal static readonly Dictionary<string, Func<GameObject>> PrefabBuilders = new Dictionary<string, Func<GameObject>>();
        static readonly Dictionary<string, GameObject> s_templates = new Dictionary<string, GameObject>();
        static readonly List<(Object obj, float due)> s_pendingDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static IEnumerable<string> PrefabPaths { get { return PrefabBuilders.Keys; } }

        // ---- messages ----

        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            if (s_methods.TryGetValue((type, name, paramCount), out MethodInfo found))
            {
                return found;
            }
            for (Type t = type; t != null && t != typeof(Object) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Fields))
                {
                    if (m.Name == name && !m.IsAbstract && !m.ContainsGenericParameters && m.GetParameters().Length == paramCount)
                    {
                        found = m;
                        break;
                    }
                }
            }
            s_methods[(type, name, paramCount)] = found;
            return found;
        }

        // Calls a Unity message by name (any visibility); exceptions are logged, as Unity does.
        internal static object Send(Object target, string message, params object[] args)
        {
            MethodInfo m = FindMethod(target.GetType(), message, args.Length);
            if (m == null)
            {
                return null;
            }
            try
            {
                return m.Invoke(target, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void LogException(Exception e) { Host.WriteLog("[exception] " + e); }

        internal static void SendAssetAwake(ScriptableObject so)
        {
            Send(so, "Awake");
            Send(so, "OnEnable");
        }

        // ---- components and activation ----

        internal static Component CreateComponent(GameObject go, Type type)
        {
            GameObject previous = ConstructingFor;
            ConstructingFor = go;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            finally
            {
                ConstructingFor = previous;
            }
            c.m_gameObject = go;
            go.m_components.Add(c);
            if (!go.m_template)
            {
                Components.Add(c);
            }
            return c;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == typeof(Transform))
            {
                return go.transform;
            }
            if (type == typeof(RectTransform))
            {
                return ToRectTransform(go);
            }
            foreach (Type required in RequiredTypes(type))
            {
                if (GetComponent(go, required) == null && !required.IsAbstract)
                {
                    AddComponent(go, required);
                }
            }
            Component c = CreateComponent(go, type);
            if (Deferred == 0 && !go.m_template && go.activeInHierarchy)
            {
                Wake(c);
            }
            return c;
        }

        // Types named by [RequireComponent] (read by reflection: any Type-valued field or property).
        static IEnumerable<Type> RequiredTypes(Type type)
        {
            foreach (object a in type.GetCustomAttributes(true))
            {
                Type at = a.GetType();
                if (!at.Name.StartsWith("RequireComponent", StringComparison.Ordinal))
                {
                    continue;
                }
                foreach (FieldInfo f in at.GetFields(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (f.FieldType == typeof(Type) && f.GetValue(a) is Type t && typeof(Component).IsAssignableFrom(t))
                    {
                        yield return t;
                    }
                }
                foreach (PropertyInfo p in at.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    if (p.PropertyType == typeof(Type) && p.GetValue(a) is Type t && typeof(Component).IsAssignableFrom(t))
                    {
                        yield return t;
                    }
                }
            }
        }

        // Replaces the object's Transform by a RectTransform, keeping hierarchy and local values (Unity does this for UI).
        internal static RectTransform ToRectTransform(GameObject go)
        {
            if (go.m_transform is RectTransform existing)
            {
                return existing;
            }
            Transform old = go.m_transform;
            RectTransform rt = (RectTransform)CreateComponent(go, typeof(RectTransform));
            go.m_components.Remove(rt);
            go.m_components[0] = rt;
            rt.m_localPosition = old.m_localPosition;
            rt.m_localRotation = old.m_localRotation;
            rt.m_localScale = old.m_localScale;
            rt.m_parent = old.m_parent;
            if (old.m_parent != null)
            {
                old.m_parent.m_children[old.m_parent.m_children.IndexOf(old)] = rt;
            }
            foreach (Transform child in old.m_children)
            {
                child.m_parent = rt;
                rt.m_children.Add(child);
            }
            old.m_children.Clear();
            old.m_destroyed = true;
            go.m_transform = rt;
            return rt;
        }

        static void Wake(Component c)
        {
            if (!c.m_awoken)
            {
                c.m_awoken = true;
                Send(c, "Awake");
            }
            if (!c.m_destroyed && !c.m_enabledState && c.IsEnabled && c.gameObject.activeInHierarchy)
            {
                c.m_enabledState = true;
                Send(c, "OnEnable");
            }
        }

        // The object became active in the hierarchy: Awake/OnEnable for it and its active children.
        internal static void Activate(GameObject go)
        {
            if (Deferred > 0 || go.m_template || go.m_destroyed)
            {
                return;
            }
            foreach (Component c in go.m_components.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy)
                {
                    return;
                }
                if (!c.m_destroyed)
                {
                    Wake(c);
                }
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                if (child.gameObject.m_activeSelf)
                {
                    Activate(child.gameObject);
                }
            }
        }

        // The object left the active hierarchy: OnDisable, and its coroutines stop (Unity's rule).
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (c.m_enabledState)
                {
                    c.m_enabledState = false;
                    Send(c, "OnDisable");
                }
                if (c is MonoBehaviour mb)
                {
                    Scheduler.StopAll(mb);
                }
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                if (child.gameObject.m_activeSelf)
                {
                    Deactivate(child.gameObject);
                }
            }
        }

        internal static void EnableComponent(Behaviour b)
        {
            GameObject go = b.gameObject;
            if (go != null && Deferred == 0 && !go.m_template && go.activeInHierarchy)
            {
                Wake(b);
            }
        }

        internal static void DisableComponent(Behaviour b)
        {
            if (b.m_enabledState)
            {
                b.m_enabledState = false;
                Send(b, "OnDisable");
            }
        }

        // ---- lookups ----

        internal static Component GetComponent(GameObject go, Type type)
        {
            foreach (Component c in go.m_components)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        internal static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> found, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            Collect(go, type, includeInactive, found, firstOnly);
        }

        static void Collect(GameObject go, Type type, bool includeInactive, List<Component> found, bool firstOnly)
        {
            foreach (Component c in go.m_components)
            {
                if (type.IsInstanceOfType(c))
                {
                    found.Add(c);
                    if (firstOnly)
                    {
                        return;
                    }
                }
            }
            foreach (Transform child in go.m_transform.m_children)
            {
                if (includeInactive || child.gameObject.m_activeSelf)
                {
                    Collect(child.gameObject, type, includeInactive, found, firstOnly);
                    if (firstOnly && found.Count > 0)
                    {
                        return;
                    }
                }
            }
        }

        internal static T[] ToArray<T>(List<Component> found)
        {
            T[] result = new T[found.Count];
            for (int i = 0; i < found.Count; i++)
            {
                result[i] = (T)(object)found[i];
            }
            return result;
        }

        // Live roots: scene objects first, then DontDestroyOnLoad ones.
        internal static List<GameObject> OrderedRoots()
        {
            List<GameObject> result = new List<GameObject>();
            foreach (GameObject go in Roots)
            {
                if (!go.m_dontDestroyOnLoad)
                {
                    result.Add(go);
                }
            }
            foreach (GameObject go in Roots)
            {
                if (go.m_dontDestroyOnLoad)
                {
                    result.Add(go);
                }
            }
            return result;
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            if (type.IsAssignableFrom(typeof(GameObject)) && type != typeof(Object))
            {
                List<Component> transforms = new List<Component>();
                foreach (GameObject root in OrderedRoots())
                {
                    CollectInChildren(root, typeof(Transform), false, transforms, false);
                }
                foreach (Component t in transforms)
                {
                    yield return t.gameObject;
                }
                yield break;
            }
            foreach (Component c in Components.ToArray())
            {
                if (!c.m_destroyed && type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy)
                {
                    yield return c;
                }
            }
        }

        // Active objects by name, or a path "a/b/c" starting at any object ("/a/b" starts at a root).
        internal static GameObject Find(string nameOrPath)
        {
            bool fromRoot = nameOrPath.StartsWith("/", StringComparison.Ordinal);
            string[] parts = nameOrPath.Trim('/').Split('/');
            foreach (GameObject root in OrderedRoots())
            {
                GameObject found = FindFrom(root, parts, fromRoot);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        static GameObject FindFrom(GameObject go, string[] parts, bool rootOnly)
        {
            if (!go.m_activeSelf)
            {
                return null;
            }
            if (go.name == parts[0])
            {
                GameObject t = go;
                for (int i = 1; i < parts.Length && t != null; i++)
                {
                    Transform next = t.transform.Find(parts[i]);
                    t = next != null && next.gameObject.m_activeSelf ? next.gameObject : null;
                }
                if (t != null)
                {
                    return t;
                }
            }
            if (!rootOnly)
            {
                foreach (Transform child in go.m_transform.m_children)
                {
                    GameObject found = FindFrom(child.gameObject, parts, false);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        // ---- destroying ----

        internal static void ScheduleDestroy(Object obj, float t) { s_pendingDestroy.Add((obj, Time.time + t)); }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy && !go.m_template)
                {
                    Deactivate(go);
                }
                MarkDestroyed(go);
                go.m_transform.AttachRaw(null);
            }
            else if (obj is Transform)
            {
                Host.WriteLog("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                if (c.m_enabledState)
                {
                    c.m_enabledState = false;
                    Send(c, "OnDisable");
                }
                DestroyComponent(c);
                c.gameObject?.m_components.Remove(c);
            }
            else
            {
                if (obj is ScriptableObject)
                {
                    Send(obj, "OnDisable");
                    Send(obj, "OnDestroy");
                }
                obj.m_destroyed = true;
            }
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                DestroyComponent(c);
            }
            go.m_destroyed = true;
            foreach (Transform child in go.m_transform.m_children.ToArray())
            {
                MarkDestroyed(child.gameObject);
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_awoken && !c.m_destroyed)
            {
                Send(c, "OnDestroy");
            }
            c.m_destroyed = true;
            if (c is MonoBehaviour mb)
            {
                Scheduler.StopAll(mb);
                mb.m_invokes.Clear();
            }
        }

        // ---- the frame ----

        internal static void Frame()
        {
            UnityEngine.Input.BeginFrame();
            if (PendingScene.HasValue)
            {
                (string name, AsyncOperation op) = PendingScene.Value;
                PendingScene = null;
                LoadScene(name, op);
            }
            RunStarts();
            // FixedUpdate runs exactly once per frame here; Unity runs it zero or more times per
            // frame on its own fixed timestep.
            RunMessage("FixedUpdate");
            RunMessage("Update");
            RunInvokes();
            Scheduler.RunWaiting();
            RunMessage("LateUpdate");
            UnityEngine.GUI.s_controls.Clear();
            // OnGUI is sent once per frame here; Unity sends it once per GUI event, which means at
            // least Layout and Repaint each frame.
            RunMessage("OnGUI");
            InEndOfFrame = true;
            try
            {
                Scheduler.RunEndOfFrame();
            }
            finally
            {
                InEndOfFrame = false;
            }
            // Due destroys run after the end-of-frame coroutines here, so those coroutines still
            // see the objects alive; Unity destroys them before rendering, which comes ahead of
            // WaitForEndOfFrame.
            RunPendingDestroys();
            Components.RemoveAll(c => c.m_destroyed);
            Time.s_time += Time.Step;
            Time.frameCount++;
        }

        static void RunStarts()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (Component c in Components.ToArray())
                {
                    if (!c.m_destroyed && c.m_enabledState && !c.m_started)
                    {
                        c.m_started = true;
                        any = true;
                        if (Send(c, "Start") is IEnumerator routine && c is MonoBehaviour mb && !mb.m_destroyed)
                        {
                            mb.StartCoroutine(routine);
                        }
                    }
                }
            }
        }

        static void RunMessage(string message)
        {
            foreach (Component c in Components.ToArray())
            {
                if (!c.m_destroyed && c.m_enabledState && c.m_started && FindMethod(c.GetType(), message, 0) != null)
                {
                    Send(c, message);
                }
            }
        }

        static void RunInvokes()
        {
            foreach (Component c in Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_invokes.Count == 0 || mb.m_destroyed || !mb.gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (MonoBehaviour.Invocation invocation in mb.m_invokes.ToArray())
                {
                    if (Time.time >= invocation.Due && mb.m_invokes.Contains(invocation))
                    {
                        invocation.Due += invocation.Rate;
                        Send(mb, invocation.Method);
                    }
                }
            }
        }

        static void RunPendingDestroys()
        {
            foreach ((Object obj, float due) item in s_pendingDestroy.ToArray())
            {
                if (item.due <= Time.time)
                {
                    s_pendingDestroy.Remove(item);
                    DestroyNow(item.obj);
                }
            }
        }

        // Destroys everything, keeping the registered builders.
        internal static void Reset()
        {
            for (int pass = 0; pass < 3 && Roots.Count > 0; pass++)
            {
                foreach (GameObject root in Roots.ToArray())
                {
                    DestroyNow(root);
                }
            }
            foreach (GameObject template in s_templates.Values)
            {
                DestroyNow(template);
            }
            Roots.Clear();
            Components.Clear();
            s_templates.Clear();
            s_pendingDestroy.Clear();
            Scheduler.Clear();
            Deferred = 0;
            BuildingTemplate = false;
            Built = null;
            PendingScene = null;
            Time.s_time = 0;
            Time.frameCount = 0;
        }
    }
}
