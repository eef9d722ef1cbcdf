// The host side of the Unity stand-in (no Unity counterpart): builders, the frame loop, input, clicks, logging, settings, reset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace StandIn
{
    public static class Host
    {
        static string s_dataPath;

        // Raised at the end of Reset so other stand-ins can clear their static world state.
        public static event Action OnReset;

        // Every Debug.Log* line and stand-in message.
        public static event Action<string> Log;

        public static Func<string, string> Setting = Environment.GetEnvironmentVariable;

        public static string ResourcesPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources");

        public static string DataPath
        {
            get
            {
                return s_dataPath ?? Setting("LANNODEX_DATA")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".lannodex");
            }
            set { s_dataPath = value; }
        }

        public static void WriteLog(string line)
        {
            Console.Out.WriteLine(line);
            Log?.Invoke(line);
        }

        public static void RegisterScene(string name, Action build)
        {
            if (!World.SceneOrder.Contains(name))
            {
                World.SceneOrder.Add(name);
            }
            World.SceneBuilders[name] = build;
        }

        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            World.PrefabBuilders[path] = build;
            World.ForgetTemplate(path);
        }

        // Runs [RuntimeInitializeOnLoadMethod] methods of the assemblies around loading the first scene, as Unity's start does.
        public static void Boot(string firstScene, params Assembly[] assemblies)
        {
            List<(MethodInfo method, RuntimeInitializeLoadType when)> methods = new List<(MethodInfo, RuntimeInitializeLoadType)>();
            foreach (Assembly assembly in assemblies)
            {
                foreach (Type type in LoadableTypes(assembly))
                {
                    if (type.ContainsGenericParameters)
                    {
                        continue;
                    }
                    foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        RuntimeInitializeOnLoadMethodAttribute a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (a != null && m.GetParameters().Length == 0)
                        {
                            methods.Add((m, a.loadType));
                        }
                    }
                }
            }
            methods.Sort((a, b) => string.CompareOrdinal(a.method.DeclaringType.FullName + "." + a.method.Name, b.method.DeclaringType.FullName + "." + b.method.Name));
            RunInitializers(methods, RuntimeInitializeLoadType.BeforeSceneLoad);
            World.LoadScene(firstScene, null);
            RunInitializers(methods, RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                List<Type> types = new List<Type>();
                foreach (Type t in e.Types)
                {
                    if (t != null)
                    {
                        types.Add(t);
                    }
                }
                return types;
            }
        }

        static void RunInitializers(List<(MethodInfo method, RuntimeInitializeLoadType when)> methods, RuntimeInitializeLoadType when)
        {
            foreach ((MethodInfo method, RuntimeInitializeLoadType w) in methods)
            {
                if (w != when)
                {
                    continue;
                }
                try
                {
                    method.Invoke(null, null);
                }
                catch (TargetInvocationException e)
                {
                    World.LogException(e.InnerException ?? e);
                }
            }
        }

        // One frame of 1/30 s: input, pending scene load, Start, Update, coroutines, LateUpdate, end of frame, Destroys, time.
        public static void Frame() { World.Frame(); }

        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds * 30f - 0.001f);
            for (int i = 0; i < frames; i++)
            {
                World.Frame();
            }
        }

        // Runs frames until done() is true or maxSeconds have passed; returns done().
        public static bool RunUntil(Func<bool> done, float maxSeconds)
        {
            int frames = (int)Math.Ceiling(maxSeconds * 30f - 0.001f);
            for (int i = 0; i < frames && !done(); i++)
            {
                World.Frame();
            }
            return done();
        }

        // An active object by name, or by path "Root/Child/Grandchild" starting at any object.
        public static GameObject Find(string nameOrPath) { return World.Find(nameOrPath); }

        // The live root objects: the scene's, then the DontDestroyOnLoad ones.
        public static IReadOnlyList<GameObject> Roots { get { return World.OrderedRoots(); } }

        // The controls OnGUI made in the last frame: kind ("button", "label"), text, and centre in Input's screen pixels (for `tap`).
        public static IEnumerable<(string kind, string text, Vector2 centre)> GuiControls
        {
            get
            {
                foreach ((string kind, Rect position, string text) c in GUI.s_controls.ToArray())
                {
                    yield return (c.kind, c.text, new Vector2(c.position.center.x, Screen.height - c.position.center.y));
                }
            }
        }

        // Pointer state for the next frame (queued: each Frame takes one); down/up transitions give one-frame ButtonDown/Up and a touch.
        public static void SetPointer(Vector2 screenPos, bool down) { SetPointer(screenPos, down, 0); }

        // The same with mouse button 1 (right) pressed instead of the left one.
        public static void SetPointer(Vector2 screenPos, bool down, int button)
        {
            UnityEngine.Input.PointerButton = button;
            UnityEngine.Input.QueuePointer(screenPos, down);
        }

        // key is down for one frame (GetKeyDown) with the held keys (GetKey), and released the next frame (GetKeyUp).
        public static void PressKey(KeyCode key, params KeyCode[] held)
        {
            KeyCode[] keys = new KeyCode[held.Length + 1];
            keys[0] = key;
            held.CopyTo(keys, 1);
            UnityEngine.Input.QueueKeys(keys);
            UnityEngine.Input.QueueKeys(new KeyCode[0]);
        }

        // Pointer down, up and click on the object's enabled handlers, at the pointer position; false if the object is not active.
        public static bool Click(GameObject go) { return Click(go, PointerEventData.InputButton.Left); }

        public static bool Click(GameObject go, PointerEventData.InputButton button)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return false;
            }
            PointerEventData data = new PointerEventData(EventSystem.current) { position = UnityEngine.Input.Pointer, button = button };
            Touch[] saved = UnityEngine.Input.s_touches;
            try
            {
                SetTouch(TouchPhase.Began, data.position);
                Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
                SetTouch(TouchPhase.Ended, data.position);
                Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
                Send<IPointerClickHandler>(go, h => h.OnPointerClick(data));
            }
            finally
            {
                UnityEngine.Input.s_touches = saved;
            }
            return true;
        }

        // Pointer down at from, begin drag, five drag steps towards to (a frame after each), end drag, pointer up.
        public static bool Drag(GameObject go, Vector2 from, Vector2 to)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return false;
            }
            PointerEventData data = new PointerEventData(EventSystem.current) { position = from, button = PointerEventData.InputButton.Left };
            Send<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            data.dragging = true;
            Send<IBeginDragHandler>(go, h => h.OnBeginDrag(data));
            for (int i = 1; i <= 5; i++)
            {
                data.position = Vector2.Lerp(from, to, i / 5f);
                Send<IDragHandler>(go, h => h.OnDrag(data));
                World.Frame();
            }
            Send<IEndDragHandler>(go, h => h.OnEndDrag(data));
            Send<IPointerUpHandler>(go, h => h.OnPointerUp(data));
            return true;
        }

        static void SetTouch(TouchPhase phase, Vector2 position)
        {
            UnityEngine.Input.s_touches = new[] { new Touch { phase = phase, position = position } };
        }

        // Like Unity's ExecuteEvents: every enabled component of the object that implements the handler.
        static void Send<T>(GameObject go, Action<T> call)
        {
            if (go == null || !go.activeInHierarchy)
            {
                return;
            }
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is T handler && !c.m_destroyed && c.IsEnabled)
                {
                    try
                    {
                        call(handler);
                    }
                    catch (Exception e)
                    {
                        World.LogException(e);
                    }
                }
            }
        }

        // Set by Application.Quit: the start stops after the command that called it.
        public static bool QuitCalled { get; set; }

        // OnApplicationQuit / OnApplicationPause(bool) to every live component.
        public static void Quit() { SendToAll("OnApplicationQuit"); }
        public static void Pause(bool paused) { SendToAll("OnApplicationPause", paused); }

        static void SendToAll(string message, params object[] args)
        {
            foreach (Component c in World.Components.ToArray())
            {
                if (!c.m_destroyed && c.m_awoken)
                {
                    World.Send(c, message, args);
                }
            }
        }

        // Destroys everything (DontDestroyOnLoad objects, prefab templates, coroutines), time and input to zero, no active scene;
        // registered builders stay. Then OnReset.
        public static void Reset()
        {
            World.Reset();
            QuitCalled = false;
            UnityEngine.Input.Clear();
            SceneManager.Clear();
            UnityEngine.Resources.Clear();
            EventSystem.current = null;
            GUI.s_controls.Clear();
            OnReset?.Invoke();
        }
    }
}
