// The gameplay scene's test game (LevelEditor.TestLevel → TestGame / LannodexTestGame): the prefab the
// MivilinGameInitializer instantiates when the level configuration says "isTesting", and the WinProgressPopup it
// opens on a win. Its world map is the level editor, which it returns to.
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using StandIn;
using UnityEngine;

namespace Lannodex.Start
{
    public static class GameplayTestGame
    {
        public const string Prefab = "Prefabs/Gameplay/LannodexTestGame";

        public static void Register()
        {
            // Loads the normal and boss shooter prefabs by the same paths the scene uses.
            Host.RegisterPrefab(Prefab, () =>
            {
                GameObject go = Make.Object("LannodexTestGame");
                LannodexTestGame game = go.AddComponent<LannodexTestGame>();
                Make.Set(game, "bubbleShooterPrefab", Resources.Load<GameObject>("Prefabs/Gameplay/LannodexBubbleShooter").GetComponent<LannodexBubbleShooter>());
                // The segmented shooter slot takes the boss shooter prefab.
                Make.Set(game, "m_segmentedBubbleShooterPrefab", Resources.Load<GameObject>(GameplayBoss.ShooterPath).GetComponent<BossBubbleShooter>());
                // Its world map is the level editor scene, so leaving a test goes back to the
                // editor.
                Make.Set(game, "worldMapSceneName", LevelEditorScene.SceneName);
                return go;
            });
            Popups.Register("WinProgressPopup", () =>
            {
                GameObject go = Make.Object("WinProgressPopup", null, typeof(RectTransform), typeof(CanvasGroup), typeof(Animator));
                WinProgressPopup popup = go.AddComponent<WinProgressPopup>();
                // There is no empty fallback here, unlike in BuildNpcBubble. Without an
                // NpcDatabase asset this field is null.
                Make.Set(popup, "m_mivilinDatabase", Resources.Load<MivilinDatabase>("NpcDatabase"));
                Make.Set(popup, "m_iconDatabase", GameplayScene.Database<IconDatabase>());
                // The mission bar is unparented and the popup holds it as m_missionBarPrefab. Its
                // fill meter is its own child.
                GameObject bar = Make.Object("MissionBar", null, typeof(RectTransform), typeof(CanvasGroup), typeof(MissionBar));
                Make.Set(bar.GetComponent<MissionBar>(), "m_imageFill", Meter("m_imageFill", bar.transform));
                Make.Set(bar.GetComponent<MissionBar>(), "m_missionBarCanvasGroup", bar.GetComponent<CanvasGroup>());
                Make.Set(popup, "m_missionBarPrefab", bar.GetComponent<MissionBar>());
                Make.Set(popup, "m_victorySFX", new AudioClip { name = "victory" });
                // The bonus and event meters are children of the popup itself.
                Make.Set(popup, "m_bonusBar", Meter("m_bonusBar", go.transform));
                Make.Set(popup, "m_eventBar", Meter("m_eventBar", go.transform));
                return go;
            });
        }

        /// <summary>
        /// A child named after the field, with an Image beside the ImageFillMeter.
        /// </summary>
        static ImageFillMeter Meter(string name, Transform parent)
        {
            return Make.Object(name, parent, typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(ImageFillMeter)).GetComponent<ImageFillMeter>();
        }
    }
}
