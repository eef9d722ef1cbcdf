// The game's cheat and debug parts and its small utilities, where the Editor's scenes and prefabs held them: the cheat
// popups the map's HUD opens ("ABTestingCheatPopup", "CinematicDebugPopup"), the About popup's cheat and dev buttons
// (each group under the game's DestroyIfNotCheatBuild/DestroyIfNotDevBuild, which remove it: this is no cheat build),
// the debug components on the objects they read, and the title's utilities. Each scene's builder calls its part here.
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Utility;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Lannodex.Start
{
    public static class DebugTools
    {
        public static void Register()
        {
            Popups.Register("ABTestingCheatPopup", () => Make.Popup<ABTestingCheatPopup>("ABTestingCheatPopup").gameObject, cache: false);
            Popups.Register("CinematicDebugPopup", () =>
            {
                CinematicDebugPopup popup = Make.Popup<CinematicDebugPopup>("CinematicDebugPopup");
                Make.Set(popup, "m_cinematicDb", Resources.Load<CinematicDatabase>("CinematicDatabase"));
                Make.Set(popup, "m_mivilinDb", Resources.Load<MivilinDatabase>("NpcDatabase"));
                return popup.gameObject;
            }, cache: false);
            StandIn.Host.RegisterScene("CollectionStarter", BuildCollectionStarter);
        }

        /// <summary>The About popup (Settings → About): its Dispatch…/cheat methods on buttons, the fan page link, the
        /// server labels, each removed by the game's own Destroy… component where it has one.</summary>
        public static GameObject AboutPopup()
        {
            AboutPopup popup = Make.Popup<AboutPopup>("AboutPopup");
            Transform root = popup.transform;
            Button("NewDailyGiftButton", root, popup.DispatchNewDailyGiftRequested);
            Button("GymLevelsButton", root, popup.DispatchGymLevelsClicked);
            Make.Set(Button("FanPageButton", root, null).gameObject.AddComponent<ClickToUri>(), "m_uriToOpen", "https://fanpage.example/");
            LocalizationDebugMenu localization = Button("LocalizationDebugButton", root, null).gameObject.AddComponent<LocalizationDebugMenu>();
            localization.GetComponent<Button>().onClick.AddListener(localization.Show);
            Make.Object("SandboxLabel", root, typeof(RectTransform), typeof(Text), typeof(DestroyIfNotSonySandbox));
            Make.Object("StagingLabel", root, typeof(RectTransform), typeof(Text), typeof(DestroyIfNotSonyStaging));
            Make.Object("CdnLabel", root, typeof(RectTransform), typeof(Text), typeof(DestroyIfNoCdn));

            Transform cheats = Make.Object("Cheats", root, typeof(RectTransform), typeof(DestroyIfNotCheatBuild)).transform;
            Button("AwardCheatCoinsButton", cheats, popup.AwardCheatCoins);
            Button("ServerTimeButton", cheats, popup.ChangeServerTimeStatus);
            Button("GoToLevelButton", cheats, popup.GoToLevel);
            Button("ReloadCollectionButton", cheats, popup.ReloadCollectionScene);
            Button("ABTestingButton", cheats, popup.DispatchABTestingClicked);
            Button("MaxLevelCheatButton", cheats, null).gameObject.AddComponent<MaxLevelCheatOnClick>();

            Transform dev = Make.Object("DevTools", root, typeof(RectTransform), typeof(DestroyIfNotDevBuild)).transform;
            Button("DialogueDebugButton", dev, popup.DispatchDialogueDebugRequested);
            return popup.gameObject;
        }

        /// <summary>The title: the tester gesture, the boot object's frame limiter, the Play button's locker and scaler,
        /// the splash's art loaded only while it shows (DelayedSpriteLoader).</summary>
        public static void Title(GameObject sony, Transform canvas, Button play, GameObject splash)
        {
            sony.AddComponent<FrameLimiter>();
            Make.Set(Make.Object("CircleGestureDetector", canvas).AddComponent<CircleGestureDetector>(), "m_cheatActiveClip", Resources.Load<AudioClip>("Audio/CheatActive"));
            Make.Set(play.gameObject.AddComponent<ButtonLocker>(), "m_button", play);
            play.gameObject.AddComponent<BigSmallScaler>();
            DelayedAsset art = new DelayedAsset();
            Make.Set(art, "m_resourcePath", "Splash/SpaSplash");
            Make.Set(art, "m_assetTypeName", typeof(Sprite).FullName);
            DelayedSpriteLoader loader = splash.AddComponent<DelayedSpriteLoader>();
            Make.Set(loader, "spriteReference", art);
            Make.Set(loader, "m_imageToLoadSpriteIn", splash.GetComponent<Image>());
        }

        /// <summary>Scene "CollectionStarter": the map with the game's older start routine (CollectionStarter, which no
        /// scene of the build holds: the map's FSM took its place) on the map's mission service and HUD.</summary>
        static void BuildCollectionStarter()
        {
            CollectionScene.Build();
            CollectionStarter starter = Make.Object("CollectionStarter").AddComponent<CollectionStarter>();
            Make.Set(starter, "m_missionService", Object.FindObjectOfType<MissionService>());
            Make.Set(starter, "m_hudManager", Object.FindObjectOfType<CollectionHudManager>());
        }

        /// <summary>A bubble prefab: its (col, row) on a text mesh child, which the game removes in the level editor.</summary>
        public static void Bubble(BaseBubble bubble)
        {
            GameObject label = Make.Object("PositionLabel", bubble.transform, typeof(TextMesh), typeof(DestroyIfLevelEditor));
            DebugDisplayBubblePosition display = label.AddComponent<DebugDisplayBubblePosition>();
            display.bubble = bubble;
            display.text = label.GetComponent<TextMesh>();
        }

        static Button Button(string name, Transform parent, UnityAction click)
        {
            Button button = Make.Button(name, parent);
            if (click != null)
                button.onClick.AddListener(click);
            return button;
        }
    }
}
