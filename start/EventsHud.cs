// The timed events' HUD buttons on the collection map, as the Editor wired them: each event HUD's object is a button
// whose click reaches the HUD's public OnClick (Papa quest, seasonal event, minimap event) or, for Hefty's challenge,
// HandleHeftysIconClicked. And the collection FSM's "JumpToHeftysChallengeReward" global event (ChallengeModeHUD sends
// it): the challenge's reward ("heftys_reward"), then the FSM idles. The minimap HUD's timer is inside its visual
// elements, so HideHUD hides it once the event is over. Called at the end of CollectionScene's builder.
using HutongGames.PlayMaker;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

namespace Lannodex.Start
{
    public static class EventsHud
    {
        public static void Wire(CollectionHudManager hud)
        {
            Button(hud.GetComponentInChildren<PapaQuestHUD>()).onClick.AddListener(hud.GetComponentInChildren<PapaQuestHUD>().OnClick);
            Button(hud.GetComponentInChildren<SeasonalEventHUD>()).onClick.AddListener(hud.GetComponentInChildren<SeasonalEventHUD>().OnClick);
            var minimapHud = hud.GetComponentInChildren<LannodexMinimapEventHUD>();
            Button(minimapHud).onClick.AddListener(minimapHud.OnClick);
            Transform visual = Make.Object("m_visualElements", minimapHud.transform, typeof(RectTransform)).transform;
            Make.Set(minimapHud, "m_visualElements", visual);
            Make.Set(minimapHud, "m_timerText", Make.Object("m_timerText", visual, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
            Make.Set(minimapHud, "m_comingSoonObject", Make.Object("m_comingSoonObject", visual, typeof(RectTransform)));
            Button(hud.GetComponentInChildren<ChallengeModeHUD>()).onClick.AddListener(hud.GetComponentInChildren<ChallengeModeHUD>().HandleHeftysIconClicked);

            var fsm = (PlayMakerFSM)Make.Get(hud.GetComponentInChildren<ChallengeModeHUD>(), "m_collectionFSM");
            fsm.AddState("Heftys Challenge Reward", new PayHeftysChallengeRewardAction { rewardId = "heftys_reward" });
            fsm.AddGlobalTransition("JumpToHeftysChallengeReward", "Heftys Challenge Reward");
            fsm.AddTransition("Heftys Challenge Reward", "FINISHED", "Idle");
        }

        static Button Button(Component hud)
        {
            hud.gameObject.AddComponent<Image>();
            return hud.gameObject.AddComponent<Button>();
        }
    }
}
