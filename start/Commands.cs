// The typed commands of the start (README): each line is one command; every command runs at least one frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using StandIn;
using UnityEngine;

namespace Lannodex.Start
{
    public static class Commands
    {
        /// <summary>Runs one command line; false when the program should stop (`quit`, or the game called Application.Quit).</summary>
        public static bool Run(string line, TextWriter output)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            string rest = line.Trim().Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "quit":
                    return false;
                case "wait":
                    Host.Run(float.Parse(rest, CultureInfo.InvariantCulture));
                    break;
                case "click":
                case "rightclick":
                    GameObject target = Find(rest);
                    if (target == null)
                        output.WriteLine("no active object " + rest);
                    else
                        Host.Click(target, words[0] == "click" ? UnityEngine.EventSystems.PointerEventData.InputButton.Left : UnityEngine.EventSystems.PointerEventData.InputButton.Right);
                    Host.Frame();
                    break;
                case "type":
                case "choose":
                    // type <field> <text>: types into an input field; choose <dropdown> <option>: picks an option
                    string what = words.Length > 2 ? rest.Substring(words[1].Length).Trim() : "";
                    GameObject control = Find(words[1]);
                    if (control == null)
                        output.WriteLine("no active object " + words[1]);
                    else if (words[0] == "type")
                        control.GetComponent<UnityEngine.UI.InputField>().StandInType(what);
                    else
                        control.GetComponent<UnityEngine.UI.Dropdown>().value = control.GetComponent<UnityEngine.UI.Dropdown>().options.FindIndex(o => o.text == what);
                    Host.Frame();
                    break;
                case "deeplink":
                    // a live-ops message button or push opened with this link (as a campaign button of the Swrve stand-in does)
                    Sony.Deeplinks.Process(rest);
                    Host.Frame();
                    break;
                case "press":
                case "drag":
                case "release":
                    Host.SetPointer(Point(words), words[0] != "release", Button(words));
                    Host.Frame();
                    break;
                case "dragobject":
                    // dragobject <object> <from x> <from y> <to x> <to y>: drags an object (its drag handlers), e.g. a placemat character
                    GameObject dragged = Find(words[1]);
                    if (dragged == null)
                        output.WriteLine("no active object " + words[1]);
                    else
                        Host.Drag(dragged, Point(words.Skip(1).ToArray()), Point(words.Skip(3).ToArray()));
                    Host.Frame();
                    break;
                case "tap":
                    Host.SetPointer(Point(words), true, Button(words));
                    Host.Frame();
                    Host.SetPointer(Point(words), false, Button(words));
                    Host.Frame();
                    break;
                case "key":
                    Host.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[words.Length - 1], true),
                        words.Skip(1).Take(words.Length - 2).Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k, true)).ToArray());
                    Host.Frame();
                    Host.Frame();
                    break;
                case "screen":
                    output.Write(Screen());
                    break;
                case "scene":
                    UnityEngine.SceneManagement.SceneManager.LoadScene(rest);
                    Host.Frame();
                    Host.Frame();
                    break;
                case "fsm":
                    RunAction(words, output);
                    break;
                default:
                    output.WriteLine("unknown command " + words[0]);
                    break;
            }
            return !Host.QuitCalled;
        }

        // An object by name or path; `name#N` is the N-th active one of that name or path (list items share a name).
        static GameObject Find(string target)
        {
            int hash = target.LastIndexOf('#');
            if (hash < 0 || !int.TryParse(target.Substring(hash + 1), out int n))
                return Host.Find(target);
            string[] parts = target.Substring(0, hash).Trim('/').Split('/');
            return Host.Roots.SelectMany(root => root.GetComponentsInChildren<Transform>())
                .Where(t => t.gameObject.activeInHierarchy && EndsWith(t, parts))
                .Select(t => t.gameObject).ElementAtOrDefault(n - 1);
        }

        static bool EndsWith(Transform t, string[] parts)
        {
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.name != parts[i])
                    return false;
            return true;
        }

        // A pointer command ending in "right" presses the right mouse button.
        static int Button(string[] words)
        {
            return words.Length > 3 && words[3] == "right" ? 1 : 0;
        }

        static Vector2 Point(string[] words)
        {
            return new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
        }

        /// <summary>The active hierarchy, each text's content and each image's sprite name.</summary>
        public static string Screen()
        {
            var text = new StringBuilder();
            foreach (GameObject root in Host.Roots)
                Dump(root.transform, 0, text);
            foreach ((string kind, string label, Vector2 centre) in Host.GuiControls)
                text.Append("OnGUI ").Append(kind).Append(" \"").Append(label).Append("\" at ").Append(centre.x).Append(' ').Append(centre.y).Append('\n');
            return text.ToString();
        }

        static void Dump(Transform t, int depth, StringBuilder text)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            text.Append(' ', depth * 2).Append(t.name);
            foreach (Component c in t.GetComponentsInChildren<Component>().Where(c => c.transform == t))
            {
                if (c is Behaviour b && !b.enabled)
                    continue;
                PropertyInfo p = c.GetType().GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
                if (p != null && p.PropertyType == typeof(string))
                    text.Append(" \"").Append(p.GetValue(c)).Append('"');
                p = c.GetType().GetProperty("sprite", BindingFlags.Public | BindingFlags.Instance);
                if (p != null && typeof(UnityEngine.Object).IsAssignableFrom(p.PropertyType) && p.GetValue(c) is UnityEngine.Object sprite && sprite != null)
                    text.Append(" [").Append(sprite.name).Append(']');
            }
            text.Append('\n');
            foreach (Transform child in t)
                Dump(child, depth + 1, text);
        }

        /// <summary>`fsm ActionClass [owner=object] field=value…`: runs one PlayMaker action of the game in a stand-in FSM on owner
        /// (an active object of the loaded scene, e.g. the one whose components the action reads; else a new object), printing
        /// the events it sends. Frames run until it sends one (FINISHED when it finished) or 10 s pass; then it runs on, and
        /// its events print when sent (after a click, say).</summary>
        static void RunAction(string[] words, TextWriter output)
        {
            var fields = words.Skip(2).Select(pair => pair.Split('=', 2)).ToDictionary(kv => kv[0], kv => kv.Length > 1 ? kv[1] : "");
            fields.Remove("owner", out string ownerPath);
            HutongGames.PlayMaker.FsmStateAction action = PlayMakerFSM.CreateAction(words[1], fields);
            GameObject owner = ownerPath == null ? new GameObject("fsm " + words[1]) : Host.Find(ownerPath);
            if (owner == null)
            {
                output.WriteLine("no active object " + ownerPath);
                return;
            }
            PlayMakerFSM fsm = PlayMakerFSM.RunAction(owner, action, sent => output.WriteLine("event " + sent));
            if (!Host.RunUntil(() => fsm == null, 10f))
                output.WriteLine("fsm " + words[1] + " still running; its events print when sent");
            else if (ownerPath == null)
                UnityEngine.Object.Destroy(owner);
        }
    }
}
