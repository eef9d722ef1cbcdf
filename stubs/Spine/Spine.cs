// Stand-in for the Spine runtime (namespace Spine: SkeletonData, Animation, Skeleton, AnimationState, TrackEntry): animations are
// read from the skeleton JSON (name, duration = last key time); tracks advance with frames and raise Complete at each loop end.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Spine
{
    public class Animation
    {
        public string name;
        public float duration;

        public Animation(string name, float duration)
        {
            this.name = name;
            this.duration = duration;
        }
    }

    public class SkeletonData
    {
        internal readonly List<Animation> m_animations = new List<Animation>();
        internal readonly List<string> m_skins = new List<string>();

        public Animation FindAnimation(string animationName)
        {
            return m_animations.Find(a => a.name == animationName);
        }

        // Reads animation names and durations (the latest "time" key of each animation) and skin names from Spine JSON.
        internal static SkeletonData FromJson(string json)
        {
            SkeletonData data = new SkeletonData();
            if (string.IsNullOrEmpty(json))
            {
                return data;
            }
            try
            {
                JObject root = JObject.Parse(json);
                if (root["animations"] is JObject animations)
                {
                    foreach (JProperty p in animations.Properties())
                    {
                        data.m_animations.Add(new Animation(p.Name, LastTime(p.Value)));
                    }
                }
                if (root["skins"] is JObject skins)
                {
                    foreach (JProperty p in skins.Properties())
                    {
                        data.m_skins.Add(p.Name);
                    }
                }
                else if (root["skins"] is JArray skinList)
                {
                    foreach (JToken s in skinList)
                    {
                        data.m_skins.Add((string)s["name"]);
                    }
                }
            }
            catch (Exception e)
            {
                // Bad JSON is logged and whatever was read before the error is kept, instead of
                // the exception the Spine JSON reader raises.
                Debug.LogError("Spine stand-in: cannot read skeleton JSON: " + e.Message);
            }
            return data;
        }

        static float LastTime(JToken token)
        {
            float last = 0f;
            if (!(token is JContainer container))
            {
                return last;
            }
            foreach (JToken t in container.DescendantsAndSelf())
            {
                if (t is JProperty p && p.Name == "time" && (p.Value.Type == JTokenType.Float || p.Value.Type == JTokenType.Integer))
                {
                    last = Math.Max(last, (float)p.Value);
                }
            }
            return last;
        }
    }

    public class Skeleton
    {
        public float r = 1f;
        public float g = 1f;
        public float b = 1f;
        public float a = 1f;

        readonly SkeletonData m_data;
        internal string m_skin;

        internal Skeleton(SkeletonData data)
        {
            m_data = data;
        }

        public void SetSkin(string skinName)
        {
            // The check runs only when the JSON listed skins, so with none any name is accepted,
            // and only the name is stored; the Spine runtime throws for any skin the data lacks
            // and swaps the slot attachments.
            if (m_data.m_skins.Count > 0 && !m_data.m_skins.Contains(skinName))
            {
                throw new ArgumentException("Skin not found: " + skinName, "skinName");
            }
            m_skin = skinName;
        }

        // (Spine.Unity's SkeletonExtensions.SetColor)
        public void SetColor(Color color)
        {
            r = color.r;
            g = color.g;
            b = color.b;
            a = color.a;
        }
    }

    public class TrackEntry
    {
        public Animation animation;
        internal bool loop;
        internal float delay;
        internal float trackTime;
        internal float nextComplete;
        internal bool completed;
        internal TrackEntry next;

        public Animation Animation { get { return animation; } }
    }

    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        // Raised when an entry reaches the end of its animation (every loop for a looping entry).
        public event TrackEntryDelegate Complete;

        internal SkeletonData Data;
        readonly List<TrackEntry> m_tracks = new List<TrackEntry>();

        // An animation the skeleton data does not have plays as a 1 s placeholder.
        const float DefaultDuration = 1f;

        public AnimationState(SkeletonData data)
        {
            Data = data;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            TrackEntry entry = NewEntry(animationName, loop);
            Expand(trackIndex);
            m_tracks[trackIndex] = entry;
            return entry;
        }

        // Queues after the last entry of the track; delay <= 0 means when the last entry completes (its current loop).
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            Expand(trackIndex);
            TrackEntry last = m_tracks[trackIndex];
            if (last == null)
            {
                return SetAnimation(trackIndex, animationName, loop);
            }
            while (last.next != null)
            {
                last = last.next;
            }
            TrackEntry entry = NewEntry(animationName, loop);
            if (delay <= 0f)
            {
                float d = last.animation.duration;
                if (d <= 0f)
                {
                    delay += last.trackTime;
                }
                else if (last.loop)
                {
                    delay += d * (1 + (int)(last.trackTime / d));
                }
                else
                {
                    delay += Math.Max(d, last.trackTime);
                }
            }
            entry.delay = delay;
            last.next = entry;
            return entry;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < m_tracks.Count ? m_tracks[trackIndex] : null;
        }

        public void ClearTrack(int trackIndex)
        {
            if (trackIndex < m_tracks.Count)
            {
                m_tracks[trackIndex] = null;
            }
        }

        // Advances every track; Complete events are raised after the tracks are updated, as Spine's event queue does.
        internal void Update(float delta)
        {
            List<TrackEntry> completed = null;
            for (int i = 0; i < m_tracks.Count; i++)
            {
                TrackEntry entry = m_tracks[i];
                if (entry == null)
                {
                    continue;
                }
                entry.trackTime += delta;
                float d = entry.animation.duration;
                if (entry.loop && d > 0f)
                {
                    while (entry.trackTime >= entry.nextComplete)
                    {
                        (completed ?? (completed = new List<TrackEntry>())).Add(entry);
                        entry.nextComplete += d;
                    }
                }
                else if (!entry.completed && entry.trackTime >= d)
                {
                    entry.completed = true;
                    (completed ?? (completed = new List<TrackEntry>())).Add(entry);
                }
                if (entry.next != null && entry.trackTime >= entry.next.delay)
                {
                    TrackEntry next = entry.next;
                    next.trackTime = entry.trackTime - next.delay;
                    m_tracks[i] = next;
                }
            }
            if (completed != null)
            {
                foreach (TrackEntry entry in completed)
                {
                    Complete?.Invoke(entry);
                }
            }
        }

        TrackEntry NewEntry(string animationName, bool loop)
        {
            // A name the data lacks falls back to a placeholder here; the Spine runtime's
            // SetAnimation and AddAnimation throw ArgumentException for it.
            Animation animation = (Data != null ? Data.FindAnimation(animationName) : null) ?? new Animation(animationName, DefaultDuration);
            return new TrackEntry { animation = animation, loop = loop, nextComplete = animation.duration };
        }

        void Expand(int trackIndex)
        {
            while (m_tracks.Count <= trackIndex)
            {
                m_tracks.Add(null);
            }
        }
    }
}
