// The collection map's popups (their PopupConfig entries and prefabs, as the PopupService prefab held them). Each
// prefab is the popup's component on an object with its Animator and CanvasGroup; empty UI fields get blank children.
using System;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

namespace Lannodex.Start
{
    public static class CollectionPopups
    {
        /// <summary>
        /// Register only records factories: each lambda runs when its popup is built, and every
        /// popup here is registered with cache: false.
        /// </summary>
        public static void Register()
        {
            Popups.Register("CinematicPopup", () =>
            {
                CinematicPopup popup = Make.Popup<CinematicPopup>("CinematicPopup");
                // The string names the popup field to fill and must match it exactly. The database
                // is loaded from Resources under NpcDatabase.
                Make.Set(popup, "m_mivilinDb", Resources.Load<MivilinDatabase>("NpcDatabase"));
                return popup.gameObject;
            }, cache: false);
            Popups.Register("MivilinUnlockPopup", () =>
            {
                MivilinUnlockPopup popup = Make.Popup<MivilinUnlockPopup>("MivilinUnlockPopup");
                Make.Set(popup, "m_mivilinDatabase", Resources.Load<MivilinDatabase>("NpcDatabase"));
                Make.Set(popup, "m_iconDatabase", Resources.Load<IconDatabase>("IconDatabase"));
                return popup.gameObject;
            }, cache: false);
            Popups.Register("DailyGiftAwardPopup", () =>
            {
                DailyGiftAwardPopup popup = Make.Popup<DailyGiftAwardPopup>("DailyGiftAwardPopup");
                Make.Set(popup, "m_mivilinDatabase", Resources.Load<MivilinDatabase>("NpcDatabase"));
                Make.Set(popup, "m_iconDatabase", Resources.Load<IconDatabase>("IconDatabase"));
                return popup.gameObject;
            }, cache: false);
            Popups.Register("DailyGiftCalendarPopup", () =>
            {
                DailyGiftCalendarPopup popup = Make.Popup<DailyGiftCalendarPopup>("DailyGiftCalendarPopup");
                // There are seven day fields, one per day. Each gets a two-Image array, with the
                // Gift child at index 0 and the Check child at index 1; for example, d = 2 makes
                // Day3Gift and Day3Check.
                string[] days = { "m_dayOneImages", "m_dayTwoImages", "m_dayThreeImages", "m_dayFourImages", "m_dayFiveImages", "m_daySixImages", "m_daySevenImages" };
                for (int d = 0; d < days.Length; d++)
                {
                    var images = new Image[2];
                    for (int i = 0; i < images.Length; i++)
                        images[i] = Make.Object("Day" + (d + 1) + (i == 0 ? "Gift" : "Check"), popup.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
                    Make.Set(popup, days[d], images);
                }
                return popup.gameObject;
            }, cache: false);
            Popups.Register("MissionGoalPopup", () =>
            {
                MissionGoalPopup popup = Make.Popup<MissionGoalPopup>("MissionGoalPopup");
                // The inner Make.Set puts the text id on the new localizer, and its result is what
                // m_missionTextLocalizer receives. The child carries a Text alongside the
                // localizer.
                Make.Set(popup, "m_missionTextLocalizer", Make.Set(Make.Object("MissionText", popup.transform, typeof(RectTransform), typeof(Text), typeof(QuameVio.Frameworks.Localization.UITextLocalizer)).GetComponent<QuameVio.Frameworks.Localization.UITextLocalizer>(), "m_id", "MissionGoal_Text"));
                return popup.gameObject;
            }, cache: false);
            // These popups need nothing beyond what Make.Popup builds. ConfirmPopup serves two
            // different keys.
            Simple<LannodexComingSoonPopup>("ComingSoonPopup");
            Simple<NewBoosterUnlockedPopup>("NewBoosterPopup");
            Simple<ConfirmPopup>("BoostersUpdatedPopup");
            Simple<ConfirmPopup>("PressPlayFTUE");
            Simple<AllLevelsCompletedPopup>("AllLevelsCompletedPopup");
            Popups.Register("NewLocationPopup", () =>
            {
                NewLocationPopupView popup = Make.Popup<NewLocationPopupView>("NewLocationPopup");
                // The single OK button goes in as a one-element array.
                Make.Set(popup, "m_closeButtons", new[] { Make.Button("OkButton", popup.transform) });
                return popup.gameObject;
            }, cache: false);
            Simple<FtueStoreMivilinPopUp>("FtueStoreMivilinPopUp");
            Simple<FtuePlaceMivilinPopup>("FtuePlaceMivilinPopUp");
            Popups.Register("SettingsPopup", () =>
            {
                MivilinSettingsPopup popup = Make.Popup<MivilinSettingsPopup>("SettingsPopup");
                // Each toggle starts on and is stored in the field whose name matches the child's
                // name.
                foreach (string toggle in new[] { "sfxToggle", "bgmToggle" })
                {
                    Toggle on = Make.Object(toggle, popup.transform, typeof(RectTransform), typeof(Toggle)).GetComponent<Toggle>();
                    on.isOn = true;
                    Make.Set(popup, toggle, on);
                }
                ServicesPopups.SettingsFacebookButton(popup);
                return popup.gameObject;
            }, cache: false);
            // AboutPopup reuses DebugTools' factory instead of building its own prefab here.
            Popups.Register("AboutPopup", DebugTools.AboutPopup, cache: false);
            Simple<BuyHeartRefillPopup>("BuyHeartRefillPopup");
        }

        static void Simple<T>(string key) where T : Component
        {
            // The key is used both as the registration key and as the name given to Make.Popup.
            Popups.Register(key, () => Make.Popup<T>(key).gameObject, cache: false);
        }
    }
}
