// The boss level's parts of the "LannodexGameplay" scene (see GameplayScene): the BossBubbleShooter prefab (the shooter
// prefab's values, its turn graph with the boss states: load and play the boss animation before the intro, its death
// before the win), the boss animation prefabs BossAnims/Gargamel|Azrael|Monty (BossAnimationController), the scene's
// BossAnimationLoader and the BossBeatenPopup.
using System.Reflection;
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using StandIn;
using UnityEngine;

namespace Lannodex.Start
{
    /// <summary>
    /// Builds the boss level's gameplay parts by registering prefab and popup builders and by
    /// filling boss fields on objects the gameplay scene passes in. Register must run before
    /// Wire(LannodexActualGame), because that overload loads ShooterPath, and Register supplies
    /// that path's builder. BuildShooter copies the normal shooter prefab's serialized values onto
    /// a BossBubbleShooter, then adds boss states to the shared turn graph. The three Wire
    /// overloads each set one or two fields and do not depend on each other.
    /// </summary>
    public static class GameplayBoss
    {
        public const string ShooterPath = "Prefabs/Gameplay/BossBubbleShooter";

        public static void Register()
        {
            Host.RegisterPrefab(ShooterPath, BuildShooter);
            // Each iteration's lambda captures its own boss name, since a foreach variable is
            // fresh per iteration, so the three prefabs get distinct names and paths.
            foreach (string boss in new[] { "Gargamel", "Azrael", "Monty" })
            {
                Host.RegisterPrefab("BossAnims/" + boss, () =>
                {
                    GameObject go = Make.Object(boss, null, typeof(MeshRenderer));
                    BossAnimationController anim = go.AddComponent<BossAnimationController>();
                    // The animator sits on a child object, while the mesh renderer stays on the
                    // root beside the controller.
                    Make.Set(anim, "m_bossAnimator", Make.Object("BossAnimator", go.transform, typeof(Animator)).GetComponent<Animator>());
                    Make.Set(anim, "m_renderer", go.GetComponent<MeshRenderer>());
                    return go;
                });
            }
            Popups.Register("BossBeatenPopup", () =>
                Make.Object("BossBeatenPopup", null, typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(Animator), typeof(BossBeatenPopup)));
        }

        /// <summary>The game prefab's boss shooter and the scene's boss animation loader.</summary>
        public static void Wire(LannodexActualGame game)
        {
            Make.Set(game, "m_bossBubbleShooterPrefab", Resources.Load<GameObject>(ShooterPath).GetComponent<BossBubbleShooter>());
        }

        public static void Wire(MivilinGameInitializer initializer)
        {
            // Each call creates a new root-level loader object, so calling it twice leaves two
            // loaders in the scene.
            Make.Set(initializer, "m_bossAnimationLoader", Make.Object("BossAnimationLoader", null, typeof(BossAnimationLoader)).GetComponent<BossAnimationLoader>());
        }

        /// <summary>The boss meter's heads (the Editor's sprites).</summary>
        public static void Wire(LannodexGameplayHud hud)
        {
            Make.Set(hud.BossHud, "m_gargamelHeadImage", Resources.Load<Sprite>("BossHud/GargamelHead"));
            Make.Set(hud.BossHud, "m_azraelHeadImage", Resources.Load<Sprite>("BossHud/AzraelHead"));
        }

        static GameObject BuildShooter()
        {
            LannodexBubbleShooter normal = Resources.Load<GameObject>("Prefabs/Gameplay/LannodexBubbleShooter").GetComponent<LannodexBubbleShooter>();
            GameObject go = Make.Object("BossBubbleShooter");
            SuperManager super = go.AddComponent<SuperManager>();
            BossBubbleShooter shooter = go.AddComponent<BossBubbleShooter>();
            // Copies every public or SerializeField field declared on LannodexBubbleShooter and
            // its bases, stopping before MonoBehaviour. Reference fields end up pointing at the
            // same objects the normal prefab holds.
            for (System.Type t = typeof(LannodexBubbleShooter); t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                        field.SetValue(shooter, field.GetValue(normal));
            // This is set after the copy loop, so the loop cannot overwrite the boss shooter's own
            // SuperManager.
            Make.Set(shooter, "m_superManager", super);
            PlayMakerFSM fsm = go.AddComponent<PlayMakerFSM>();
            GameplayScene.BuildTurnGraph(fsm);
            fsm.AddState("Instantiate Boss", new BubbleShooterBossInstantiateAnim());
            fsm.AddState("Boss Intro", new BubbleShooterBossIntroAnim());
            fsm.AddState("Boss Death", new BubbleShooterBossDeathAnim());
            // Trace: Instantiate Boss, then Boss Intro, then the turn graph's Intro. Later, WIN
            // from Check Game Over goes to Boss Death, then Win.
            fsm.SetStartState("Instantiate Boss");
            fsm.AddTransition("Instantiate Boss", "FINISHED", "Boss Intro");
            fsm.AddTransition("Boss Intro", "FINISHED", "Intro");
            fsm.AddTransition("Check Game Over", "WIN", "Boss Death");
            fsm.AddTransition("Boss Death", "FINISHED", "Win");
            fsm.enabled = false;
            return go;
        }
    }
}
