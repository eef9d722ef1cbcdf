// The timed events' popups on the collection map and the minimap (Papa quest, seasonal event, minimap event, Hefty's
// challenge, unlimited hearts, reward sequences): their PopupConfig entries and prefabs, as the PopupService prefab
// held them. Each prefab is the popup's component with its Animator and CanvasGroup; an empty field of one of the
// game's own view parts (a fill meter, a localizer, the leaderboard) gets a child with that part (a localizer with its Text), as the prefab had.
using System;
using System.Reflection;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

namespace Lannodex.Start
{
    public static class EventsPopups
    {
        public static void Register()
        {
            // Papa quest: the FTUE and congrats popups animate their second child (the panel)
            Panel<ClosePopup>("FtuePapaQuests");
            Panel<ClosePopup>("PapaQuestCongratsPopup");
            Simple<PapaQuestPopup>("PapaQuestPopup");
            Simple<PapaQuestFailedPopup>("PapaQuestPopupFailed", "m_buttonLocalization", "PapaQuest_ExtendButton");
            Simple<PapaQuestPayToAdvancePopup>("PapaQuestPaytoAdvancePopup");
            Simple<PapaQuestVictoryFlowPopup>("PapaQuestVictoryFlowPopup");
            // seasonal event
            Simple<SeasonalEventPopup>("SeasonalEventPopup");
            Simple<SeasonalEventFTUEPopup>("SeasonalEventFTUEPopup");
            Simple<SeasonalEventFailedPopup>("SeasonalEventFailedPopup");
            Simple<SeasonalEventPayToWinPopup>("SeasonalEventPayToWinPopup");
            Simple<SeasonalEventCompletedPopup>("SeasonalEventCompletedPopup");
            Simple<SeasonalEventVictoryFlowPopup>("SeasonalEventVictoryFlowPopup");
            // minimap event
            Simple<LannodexMinimapEventCollectPrizePopup>("LannodexMinimapEventCollectPrizePopup");
            Simple<LannodexMinimapEventCompletedPopup>("LannodexMinimapEventCompletedPopup");
            Simple<LannodexMinimapEventEndedPopup>("LannodexMinimapEventEndedPopup");
            Simple<LannodexMinimapEventFTUEPopup>("LannodexMinimapEventFTUEPopup");
            Simple<LannodexMinimapEventWinPopup>("LannodexMinimapEventWinPopup");
            Simple<MinimapLoseProgressWarningPopup>("MinimapLoseProgressWarningPopup", "m_messageTextLocalizer", "Minimap_LoseProgressWarning");
            // Hefty's challenge, unlimited hearts, rewards
            Popups.Register("HeftysChallengeLeaderboardPopup", GameplayPopups.BuildHeftysPopup, cache: false);
            Simple<UnlimitedHeartsEventPopup>("UnlimitedHeartsEventPopup");
            Simple<UnlimitedHeartsBoosterPopup>("UnlimitedHeartsBoosterPopup");
            Popups.Register("RewardsSequencePopup", () =>
            {
                RewardsSequencePopup popup = Make.Popup<RewardsSequencePopup>("RewardsSequencePopup");
                popup.m_boxImagesArray = new[] { new RewardsSequencePopup.BoxImages { boxId = "misteryBox" } };
                Make.Set(popup, "m_ghostSystem", Make.Object("m_ghostSystem", popup.transform, typeof(RectTransform), typeof(ParticleSystem), typeof(ParticleSystemRenderer)).GetComponent<ParticleSystem>());
                Animator box = Make.Object("m_boxAnim", popup.transform, typeof(RectTransform), typeof(Animator)).GetComponent<Animator>();
                Make.Set(popup, "m_boxAnim", box);
                BoxOpenedEvent opened = box.gameObject.AddComponent<BoxOpenedEvent>();
                opened.popup = popup;
                return popup.gameObject;
            }, cache: false);
        }

        /// <summary>The box's "Open" clip and its animation event: each time the box opens, a reward is revealed.</summary>
        public class BoxOpenedEvent : MonoBehaviour
        {
            public RewardsSequencePopup popup;
            bool m_open;

            void Update()
            {
                bool open = GetComponent<Animator>().GetBool("Open");
                if (open && !m_open)
                    popup.RevealReward();
                m_open = open;
            }
        }

        /// <summary>A popup of its parts; a fixed text's id (the field a localizer, or a string holding the id) as the prefab set it.</summary>
        static void Simple<T>(string key, string textField = null, string id = null) where T : Component
        {
            Popups.Register(key, () =>
            {
                T popup = Parts(Make.Popup<T>(key));
                if (textField != null && Make.Get(popup, textField) is QuameVio.Frameworks.Localization.BaseLocalizer localizer)
                    Make.Set(localizer, "m_id", id);
                else if (textField != null)
                    Make.Set(popup, textField, id);
                return popup.gameObject;
            }, cache: false);
        }

        static void Panel<T>(string key) where T : Component
        {
            Popups.Register(key, () =>
            {
                GameObject go = Make.Object(key, null, typeof(RectTransform), typeof(CanvasGroup), typeof(Animator));
                Make.Object("Dim", go.transform, typeof(RectTransform));
                Make.Object("Panel", go.transform, typeof(RectTransform));
                return Parts(go.AddComponent<T>()).gameObject;
            }, cache: false);
        }


        /// <summary>Each empty serialized field (or array, of three) of one of the game's own component types gets a child holding that component.</summary>
        internal static T Parts<T>(T component) where T : Component
        {
            for (Type type = component.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    Type ft = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                    bool serialized = field.IsPublic || field.GetCustomAttribute<SerializeField>() != null;
                    if (!serialized || !typeof(Component).IsAssignableFrom(ft) || ft.IsAbstract || ft.Assembly != typeof(PapaQuestService).Assembly || field.GetValue(component) != null)
                        continue;
                    Array parts = Array.CreateInstance(ft, field.FieldType.IsArray ? 3 : 1);
                    for (int i = 0; i < parts.Length; i++)
                    {
                        GameObject part = Make.Object(field.Name + (field.FieldType.IsArray ? i.ToString() : ""), component.transform, typeof(RectTransform));
                        if (ft.Name.EndsWith("Localizer"))
                            part.AddComponent<UnityEngine.UI.Text>();
                        parts.SetValue(part.AddComponent(ft), i);
                    }
                    field.SetValue(component, field.FieldType.IsArray ? parts : parts.GetValue(0));
                }
            }
            return component;
        }
    }
}
