// Stand-in for Unity's scene and prefab loading (no public Unity type): builders, filling empty engine-object fields, scene switches.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandIn
{
    internal static partial class World
    {
        // Runs a scene or prefab builder like Unity loading a scene: messages wait, then empty engine-object fields are filled.
        internal static GameObject RunBuilder(Func<GameObject> build, bool template)
        {
            bool previousTemplate = BuildingTemplate;
            List<GameObject> previousBuilt = Built;
            BuildingTemplate = template;
            Built = new List<GameObject>();
            Deferred++;
            GameObject result;
            try
            {
                result = build();
                FillEmptyFields(Built);
            }
            finally
            {
                Deferred--;
                BuildingTemplate = previousTemplate;
                Built = previousBuilt;
            }
            if (!template && Deferred == 0)
            {
                foreach (GameObject root in OrderedRoots())
                {
                    if (root.activeInHierarchy)
                    {
                        Activate(root);
                    }
                }
            }
            return result;
        }

        // A serialized engine-object field (GameObject or a Stubs component type) still empty gets a blank child named after it.
        static void FillEmptyFields(List<GameObject> built)
        {
            foreach (GameObject go in built.ToArray())
            {
                if (go.m_destroyed)
                {
                    continue;
                }
                foreach (Component c in go.m_components.ToArray())
                {
                    for (Type t = c.GetType(); t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        foreach (FieldInfo f in t.GetFields(Fields))
                        {
                            Type ft = f.FieldType;
                            bool engineObject = ft == typeof(GameObject) || typeof(Component).IsAssignableFrom(ft) && ft.Assembly == s_stubs && !ft.IsAbstract;
                            if (!engineObject || !IsSerializedField(f) || HasAttribute(f, "HideInInspector") || !ReferenceEquals(f.GetValue(c), null))
                            {
                                continue;
                            }
                            // Unity leaves an unassigned GameObject or component field null, but
                            // this stub gives it a blank child named after the field and assigns
                            // the child, its Transform or a new component of the field's type.
                            GameObject child = new GameObject(f.Name);
                            if (c.transform is RectTransform || ft == typeof(RectTransform))
                            {
                                ToRectTransform(child);
                            }
                            child.m_transform.AttachRaw(c.transform);
                            object value = ft == typeof(GameObject) ? child : typeof(Transform).IsAssignableFrom(ft) ? child.m_transform : AddComponent(child, ft);
                            f.SetValue(c, value);
                        }
                    }
                }
            }
        }

        internal static GameObject GetTemplate(string path)
        {
            if (s_templates.TryGetValue(path, out GameObject template) && template != null)
            {
                return template;
            }
            if (!PrefabBuilders.TryGetValue(path, out Func<GameObject> build))
            {
                return null;
            }
            template = RunBuilder(build, true);
            if (template != null)
            {
                MakeTemplate(template);
                s_templates[path] = template;
            }
            return template;
        }

        // A prefab path with no builder, loaded as a component type: a template object holding that component.
        internal static GameObject GetBlankTemplate(string path, Type type)
        {
            string key = path + "|" + type.FullName;
            if (s_templates.TryGetValue(key, out GameObject template) && template != null)
            {
                return template;
            }
            template = RunBuilder(() =>
            {
                GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
                go.AddComponent(type);
                return go;
            }, true);
            s_templates[key] = template;
            return template;
        }

        internal static void ForgetTemplate(string path)
        {
            if (s_templates.TryGetValue(path, out GameObject template))
            {
                DestroyNow(template);
                s_templates.Remove(path);
            }
        }

        static void MakeTemplate(GameObject go)
        {
            go.m_template = true;
            Roots.Remove(go);
            foreach (Component c in go.m_components)
            {
                Components.Remove(c);
            }
            foreach (Transform child in go.m_transform.m_children)
            {
                MakeTemplate(child.gameObject);
            }
        }

        // ---- scenes ----

        internal static void LoadScene(string name, AsyncOperation op)
        {
            Scene old = SceneManager.s_active;
            foreach (GameObject root in Roots.ToArray())
            {
                if (!root.m_dontDestroyOnLoad)
                {
                    DestroyNow(root);
                }
            }
            if (old.name != null)
            {
                SceneManager.RaiseUnloaded(old);
            }
            SceneManager.s_active = new Scene(name, SceneOrder.IndexOf(name));
            if (SceneBuilders.TryGetValue(name, out Action build))
            {
                RunBuilder(() =>
                {
                    build();
                    return null;
                }, false);
            }
            else
            {
                // Unity does not load a scene that is missing from the build settings; it logs an
                // error and keeps the current scene. Here the old roots are already destroyed and
                // the empty scene becomes active, with only a log line written.
                Host.WriteLog("scene " + name + " has no builder");
            }
            if (op != null)
            {
                // The operation is done as soon as LoadScene returns, whereas an async load in
                // Unity finishes on a later frame.
                op.m_done = true;
            }
            SceneManager.RaiseLoaded(SceneManager.s_active);
        }
    }
}
