// The timed events' HUD buttons on the collection map, as the Editor wired them: each event HUD's object is a button
// whose click reaches the HUD's public OnClick (Papa quest, seasonal event, minimap event) or, for Hefty's challenge,
// HandleHeftysIconClicked. Called at the end of CollectionScene's builder.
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
            Button(hud.GetComponentInChildren<LannodexMinimapEventHUD>()).onClick.AddListener(hud.GetComponentInChildren<LannodexMinimapEventHUD>().OnClick);
            Button(hud.GetComponentInChildren<ChallengeModeHUD>()).onClick.AddListener(hud.GetComponentInChildren<ChallengeModeHUD>().HandleHeftysIconClicked);
        }

        static Button Button(Component hud)
        {
            hud.gameObject.AddComponent<Image>();
            return hud.gameObject.AddComponent<Button>();
        }
    }
}
