// Support for the library stand-ins (no Unity or library counterpart): runs a callback on a later frame, as an SDK answering
// asynchronously would (Facebook, ads, Swrve, Zendesk, Adjust).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
    internal sealed class Later : MonoBehaviour
    {
        sealed class Item
        {
            public int Frames;
            public Action Call;
        }

        static Later s_runner;
        static readonly List<Item> s_items = new List<Item>();

        static Later()
        {
            Host.OnReset += () =>
            {
                s_items.Clear();
                s_runner = null;
            };
        }

        // Runs call in the frame that comes frames Updates from now (1 = the next frame).
        internal static void Call(Action call, int frames = 1)
        {
            if (s_runner == null)
            {
                GameObject go = new GameObject("[StandIn.Later]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                s_runner = go.AddComponent<Later>();
            }
            s_items.Add(new Item { Frames = frames, Call = call });
        }

        void Update()
        {
            foreach (Item item in s_items.ToArray())
            {
                if (--item.Frames > 0)
                {
                    continue;
                }
                s_items.Remove(item);
                try
                {
                    item.Call();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
