// The popups the "LannodexGameplay" scene opens (see GameplayScene), registered with the popup service's list.
using System;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Popups;
using UnityEngine;

namespace Lannodex.Start
{
    /// <summary>
    /// Popup names are paired with build functions that make a fresh popup root through Popup and
    /// then create and wire its children; the one-line lambdas make a bare root carrying only the
    /// popup's component.
    /// </summary>
    public static class GameplayPopups
    {
        public static void Register()
        {
            Popups.Register("LevelInfoPopup", BuildLevelInfoPopup);
            Popups.Register("PausePopup", () => Popup("PausePopup", typeof(QuameVio.ExampleProject.PausePopup)));
            Popups.Register("SecondChancePopup", BuildSecondChancePopup);
            Popups.Register("LosePopup", BuildLosePopup);
            Popups.Register("NoHeartsPopup", () => Popup("NoHeartsPopup", typeof(NoHeartsPopup)));
            Popups.Register("MissionTallyPopup", BuildMissionTallyPopup);
            Popups.Register("HeftysChallengeLeaderboardPopup", BuildHeftysPopup);
            // The leaderboard row is registered as a prefab under the same path that
            // BuildHeftysPopup passes to Resources.Load for the list's cell prefab, so the two
            // strings must stay identical.
            StandIn.Host.RegisterPrefab("Gameplay/HeftysLeaderboardItem", () => Make.Object("HeftysLeaderboardItem", null, typeof(RectTransform), typeof(HeftysLeaderboardItem)));
            Popups.Register("GymLevelsPopup", BuildGymLevelsPopup);
            // Both heart warnings use ConfirmCancelPopup and differ only in the object name they
            // are given.
            Popups.Register("LoseHeartWarningPopup", () => Popup("LoseHeartWarningPopup", typeof(ConfirmCancelPopup)));
            Popups.Register("WontLoseHeartWarningPopup", () => Popup("WontLoseHeartWarningPopup", typeof(ConfirmCancelPopup)));
        }

        /// <summary>
        /// Level info popup: a booster HUD child holds three BoosterButtons, and the popup also
        /// gets the shared booster and icon databases from GameplayScene.
        /// </summary>
        static GameObject BuildLevelInfoPopup()
        {
            GameObject go = Popup("LevelInfoPopup", typeof(MivilinLevelInfoPopup));
            MivilinLevelInfoPopup popup = go.GetComponent<MivilinLevelInfoPopup>();
            GameObject boosters = Make.Object("m_boosterHud", go.transform);
            LevelInfoBoosterHud boosterHud = boosters.AddComponent<LevelInfoBoosterHud>();
            Make.Set(boosterHud, "m_boosterDatabase", GameplayScene.Database<BoosterDatabase>());
            foreach (string button in new[] { "m_starShowerButton", "m_superFillButton", "m_moreBubblesButton" })
            {
                // Each button object carries the same name as the LevelInfoBoosterHud field it is
                // set into, so a renamed field means renaming the entry here as well.
                Make.Set(boosterHud, button, Make.Object(button, boosters.transform, typeof(BoosterButton)).GetComponent<BoosterButton>());
            }
            Make.Set(popup, "m_boosterHud", boosterHud);
            Make.Set(popup, "m_iconDatabase", GameplayScene.Database<IconDatabase>());
            return go;
        }

        /// <summary>The tally: Home, Share and Play under the regular buttons, Collect under its own parent; RefreshView shows
        /// the Collect one alone after a level that rescued a character, so the character is collected on the map.</summary>
        static GameObject BuildMissionTallyPopup()
        {
            GameObject go = Popup("MissionTallyPopup", typeof(MissionTallyPopupView));
            MissionTallyPopupView popup = go.GetComponent<MissionTallyPopupView>();
            // Two RectTransform parents sit side by side under the popup, so one group of buttons
            // can be shown while the other is hidden.
            GameObject regular = Make.Object("m_regularButtonsParent", go.transform, typeof(RectTransform));
            GameObject collect = Make.Object("m_collectButtonParent", go.transform, typeof(RectTransform));
            Make.Set(popup, "m_regularButtonsParent", regular);
            Make.Set(popup, "m_collectButtonParent", collect);
            // Home, Share and Play each get their own object under the regular parent, with an
            // Image and a Button, and the Button is set into the field of the same name.
            foreach (string button in new[] { "m_homeButton", "m_shareButton", "m_playButton" })
                Make.Set(popup, button, Make.Object(button, regular.transform, typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>());
            Make.Set(popup, "m_collectButton", Make.Object("m_collectButton", collect.transform, typeof(RectTransform), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>());
            return go;
        }

        /// <summary>One block of text a second-chance purchase (SECOND_CHANCE_COST_1..4), with and without a Papa quest.</summary>
        static GameObject BuildSecondChancePopup()
        {
            GameObject go = Popup("SecondChancePopup", typeof(MivilinSecondChancePopup));
            MivilinSecondChancePopup popup = go.GetComponent<MivilinSecondChancePopup>();
            GameObject quest = Make.Object("m_questParent", go.transform);
            GameObject noQuest = Make.Object("m_noQuestParent", go.transform);
            // Four blocks for each variant; the loop numbers them from 1, so i = 0 gives
            // QuestBlock1 and NoQuestBlock1, and i = 3 gives QuestBlock4 and NoQuestBlock4.
            var questBlocks = new GameObject[4];
            var noQuestBlocks = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                questBlocks[i] = Make.Object("QuestBlock" + (i + 1), quest.transform);
                noQuestBlocks[i] = Make.Object("NoQuestBlock" + (i + 1), noQuest.transform);
            }
            Make.Set(popup, "m_questParent", quest);
            Make.Set(popup, "m_noQuestParent", noQuest);
            // The arrays are set in loop order, so index 0 of each is block 1 of its parent.
            Make.Set(popup, "m_questBlocks", questBlocks);
            Make.Set(popup, "m_noQuestBlocks", noQuestBlocks);
            return go;
        }

        /// <summary>The lose popup shows the hearts left, one image a heart (HEART_LIMIT 5).</summary>
        static GameObject BuildLosePopup()
        {
            GameObject go = Popup("LosePopup", typeof(MivilinLosePopup));
            // The array length sets the heart count: five images named Heart1 to Heart5, all
            // direct children of the popup root.
            var hearts = new UnityEngine.UI.Image[5];
            for (int i = 0; i < hearts.Length; i++)
            {
                hearts[i] = Make.Object("Heart" + (i + 1), go.transform, typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>();
            }
            // Assigned straight to the public field rather than through Make.Set.
            go.GetComponent<MivilinLosePopup>().m_heartSprites = hearts;
            return go;
        }

        /// <summary>The leaderboard's list makes a row a player from its cell prefab, a HeftysLeaderboardItem (its texts and own-row mark are blank children).</summary>
        internal static GameObject BuildHeftysPopup()
        {
            GameObject go = Popup("HeftysChallengeLeaderboardPopup", typeof(HeftysChallengeLeaderboardPopup));
            // The leaderboard component gets its own child object, and that component is then set
            // into the popup's m_leaderboard.
            HeftysChallengeLeaderboard leaderboard = Make.Object("m_leaderboard", go.transform, typeof(HeftysChallengeLeaderboard)).GetComponent<HeftysChallengeLeaderboard>();
            Make.Set(go.GetComponent<HeftysChallengeLeaderboardPopup>(), "m_leaderboard", leaderboard);
            // The scrolling list sits under the leaderboard, and its cell prefab is the row
            // registered in Register under the same path.
            var list = Make.Object("m_loopScrollRect", leaderboard.transform, typeof(RectTransform), typeof(UnityEngine.UI.LoopScrollRect)).GetComponent<UnityEngine.UI.LoopScrollRect>();
            list.cellPrefab = Resources.Load<GameObject>("Gameplay/HeftysLeaderboardItem");
            Make.Set(leaderboard, "m_loopScrollRect", list);
            return go;
        }

        /// <summary>The gym (debug) list: one item a TextAsset under LevelData/GymLevels, a label and a button.</summary>
        static GameObject BuildGymLevelsPopup()
        {
            GameObject go = Popup("GymLevelsPopup", typeof(GymLevelsPopup));
            // The GymItem template has no parent, so it is created at the scene root rather than
            // under the popup, with a Label text and a Button as its children.
            GameObject item = Make.Object("GymItem", null, typeof(RectTransform));
            Make.Object("Label", item.transform, typeof(UnityEngine.UI.Text));
            Make.Object("Button", item.transform, typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button));
            GymLevelsPopup popup = go.GetComponent<GymLevelsPopup>();
            Make.Set(popup, "m_gymItem", item);
            // m_gridParent is a RectTransform child of the popup that the gym items are placed
            // under.
            Make.Set(popup, "m_gridParent", Make.Object("m_gridParent", go.transform, typeof(RectTransform)).GetComponent<RectTransform>());
            return go;
        }

        /// <summary>
        /// Shared popup root: a GameObject with RectTransform, Canvas, CanvasGroup and Animator,
        /// plus the given component type added last; callers read that component back with
        /// GetComponent.
        /// </summary>
        static GameObject Popup(string name, Type type)
        {
            GameObject go = Make.Object(name, null, typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(Animator));
            go.AddComponent(type);
            return go;
        }
    }
}
