// The bubble prefabs of every bubble class of the first commit and the one bubble type id table the gameplay scene's
// BubbleDatabase and the level editor share (the first commit's BubbleDatabase asset is missing). Ids the game's code
// names: 1 basic, 2 item, 6 rainbow (booster), 33 NPC, 91 ignored by the aim line (foam: shots pass through it),
// 98 star (StarShower; a star pop gives +3 bubbles, PlusBubble's rule), 102/103/104 horizontal zap, colour clear, vertical
// zap (boosters), 105..108 the supers (FireMode). The win check counts 1, 12, 87, 92, 95, 97, 100: the six coloured
// kinds beside the basic one (ColoredBubbleBase classes) take those. The rest (40..56) are made up.
// Art prefabs are poolables (BubbleArtPoolable, ThreeWay/FreezeBall art, ParticleEffectPoolable for effects) that the
// bubbles take through PoolManager.
using System;
using System.Collections.Generic;
using System.Reflection;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Bubbles;
using StandIn;
using UnityEngine;

namespace Lannodex.Start
{
    public static class GameplayBubbles
    {
        const string Prefabs = "Prefabs/Gameplay/Bubbles/";
        const string Art = "Prefabs/Gameplay/BubbleArt/";

        /// <summary>Bubble type id → bubble class; types 1, 2 and 33 keep the gameplay scene's own prefabs.</summary>
        public static readonly (int type, Type bubble)[] Types =
        {
            (6, typeof(RainbowBubble)),
            (12, typeof(DoubleColorBubble)),
            (40, typeof(WoodBubble)),
            (41, typeof(LannodexGlassBubble)),
            (42, typeof(SpikeBubble)),
            (43, typeof(FogBubble)),
            (44, typeof(WildcardBubble)),
            (45, typeof(FreezeBallBubble)),
            (46, typeof(GhostBubble)),
            (47, typeof(CoverBubble)),
            (48, typeof(ThreeWayBlastBubble)),
            (49, typeof(LannodexMagicMirrorBubble)),
            (50, typeof(LannodexMagicCauldronBubble)),
            (51, typeof(PrimeExplodeBubble)),
            (52, typeof(TripleDentGumBubble)),
            (53, typeof(LannodexDuplicatorBubble)),
            (54, typeof(UnsupportedBubble)),
            (55, typeof(BirdBubble)),
            (56, typeof(MorphBubble)),
            (87, typeof(LannodexIceBubble)),
            (91, typeof(FoamBubble)),
            (92, typeof(ButterflyBubble)),
            (95, typeof(RetractableSpikeBubble)),
            (97, typeof(VanishingBubble)),
            (98, typeof(PlusBubble)),
            (100, typeof(FreeFloatingBubble)),
            (102, typeof(HorizontalZapBubble)),
            (103, typeof(ColorClearBoosterBubble)),
            (104, typeof(VerticalZapBubble)),
            ((int)FireMode.Bomb, typeof(BombBubble)),
            ((int)FireMode.Bounce, typeof(BounceSuperBubble)),
            ((int)FireMode.North, typeof(NorthSuperBubble)),
            ((int)FireMode.VSplit, typeof(VeeSuperBubble)),
        };

        /// <summary>
        /// A linear search that returns the first id listed for the class. A class not in Types
        /// throws ArgumentException with its name, and that includes the bubbles for ids 1, 2 and
        /// 33. A null class throws on bubble.Name.
        /// </summary>
        public static int Id(Type bubble)
        {
            foreach (var (type, b) in Types)
                if (b == bubble)
                    return type;
            throw new ArgumentException(bubble.Name);
        }

        /// <summary>
        /// Unlike the scene's list, this one starts with None, so every per-colour array gets seven
        /// entries, the None one included.
        /// </summary>
        static readonly BubbleColorMask[] Colors =
            { BubbleColorMask.None, BubbleColorMask.Red, BubbleColorMask.Blue, BubbleColorMask.Yellow, BubbleColorMask.Green, BubbleColorMask.Teal, BubbleColorMask.Purple };

        public static void Register()
        {
            GameplayBoosters.Register();
            GameplayBoss.Register();
            foreach (var (type, bubble) in Types)
            {
                // Each pass captures its own bubble class. The path is Prefabs plus the class
                // name, so two Types rows with one class would share a path.
                Host.RegisterPrefab(Prefabs + bubble.Name, () => Build(bubble));
            }
        }

        /// <summary>The database entries for the gameplay scene's BubbleDatabase.</summary>
        public static IEnumerable<BubbleDatabase.BubbleTypePrefabPair> Entries()
        {
            // One entry per Types row, in table order. A duplicate id gives a duplicate entry.
            foreach (var (type, bubble) in Types)
                yield return new BubbleDatabase.BubbleTypePrefabPair { bubbleType = type, prefab = Resources.Load<GameObject>(Prefabs + bubble.Name) };
        }

        static GameObject Build(Type type)
        {
            GameObject go = Make.Object(type.Name);
            // A radius of 0.5 gives a diameter of one world unit, which is one board column.
            go.AddComponent<CircleCollider2D>().radius = 0.5f;
            BaseBubble bubble = (BaseBubble)go.AddComponent(type);
            bubble.artPlacement = Make.Object("ArtPlacement", go.transform).transform;
            // Set before the field loop, which fills only null fields, so popEffectPrefab isn't
            // replaced by a per-class effect. This is Art + "PopEffect", not the scene's
            // Prefabs/Gameplay/PopEffect.
            Make.Set(bubble, "popEffectPrefab", Effect("PopEffect"));
            // A free floating bubble holds on with nothing above it and rises (its prefab's anchor flag).
            bubble.isAnchor = type == typeof(FreeFloatingBubble);
            // Fills each field that is declared by the bubble class and its bases up to
            // MonoBehaviour, is still null, and isn't [NonSerialized]. Value-type fields never
            // read as null, so they are skipped. Field types not handled below stay null.
            for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.GetValue(bubble) != null || field.IsDefined(typeof(NonSerializedAttribute)))
                        continue;
                    // The asset name. For example, a field m_popVfx on FogBubble gives
                    // "FogBubble.m_popVfx", loaded from Art plus that name.
                    string name = type.Name + "." + field.Name;
                    if (field.FieldType == typeof(GameObject))
                        field.SetValue(bubble, IsEffect(field.Name) ? Effect(name) : ArtPrefab(name, type));
                    else if (field.FieldType == typeof(Animator))
                        field.SetValue(bubble, ArtPrefab(name, type).GetComponent<Animator>());
                    else if (field.FieldType == typeof(ColorGameObjectPair[]))
                        field.SetValue(bubble, Array.ConvertAll(Colors, c => new ColorGameObjectPair(c, IsEffect(field.Name) ? Effect(name + c) : ArtPrefab(name + c, type))));
                    else if (field.FieldType == typeof(ColorGameObjectPlacement[]))
                        field.SetValue(bubble, Array.ConvertAll(Colors, c => new ColorGameObjectPlacement(c, ArtPrefab(name + c, type), bubble.artPlacement)));
                    else if (field.FieldType == typeof(AnimationCurve))
                        field.SetValue(bubble, new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
                }
            }
            return go;
        }

        /// <summary>
        /// The check is case-sensitive. "m_popVfx" and "m_hitEffect" count as effects, while
        /// "m_vfx" and "m_effect" don't and get art prefabs.
        /// </summary>
        static bool IsEffect(string field)
        {
            return field.Contains("VFX") || field.Contains("Vfx") || field.Contains("Effect");
        }

        /// <summary>A bubble's art: a BubbleArtPoolable (the three-way and freeze ball kinds where their bubble reads them).</summary>
        static GameObject ArtPrefab(string name, Type bubble)
        {
            string path = Art + name;
            Host.RegisterPrefab(path, () =>
            {
                // Chosen by the owning bubble class, so every art prefab a ThreeWayBlastBubble or
                // FreezeBallBubble gets has that poolable, the per-colour ones too.
                Type poolable = bubble == typeof(ThreeWayBlastBubble) ? typeof(ThreeWayBubbleArtPoolable)
                    : bubble == typeof(FreezeBallBubble) ? typeof(FreezeBallArtPoolable) : typeof(BubbleArtPoolable);
                GameObject art = Make.Object(name, null, typeof(SpriteRenderer), typeof(Animator), typeof(Spine.Unity.SkeletonAnimation), poolable);
                // Resources.Load gives null when no sprite has the name, which leaves the renderer
                // empty.
                art.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("BubbleArt/" + name);
                if (poolable == typeof(ThreeWayBubbleArtPoolable))
                    foreach (string side in new[] { "m_topPosition", "m_leftPosition", "m_rightPosition" })
                        Make.Set(art.GetComponent<ThreeWayBubbleArtPoolable>(), side, Make.Object(side, art.transform).transform);
                if (poolable == typeof(FreezeBallArtPoolable))
                    Make.Set(art.GetComponent<FreezeBallArtPoolable>(), "m_freezeBubbleEffect", Make.Object("FreezeEffect", art.transform, typeof(ParticleSystem)));
                return art;
            });
            return Resources.Load<GameObject>(path);
        }

        /// <summary>A particle effect poolable (pop, zap, blast, super effects).</summary>
        static GameObject Effect(string name)
        {
            // Effects share the Art folder with art prefabs, so an effect and an art prefab with
            // the same name would share one path.
            string path = Art + name;
            Host.RegisterPrefab(path, () => Make.Object(name, null, typeof(ParticleSystem), typeof(Animator), typeof(ParticleEffectPoolable)));
            return Resources.Load<GameObject>(path);
        }
    }
}
