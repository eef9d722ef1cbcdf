// The booster popups the gameplay scene opens (see GameplayBubbles.Register): BuyBoosterPopup (a booster for coins, from the
// booster bar, the super meter and the level info popup's pre-level boosters) and PurchaseSuccessPopup after a purchase.
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

namespace Lannodex.Start
{
    public static class GameplayBoosters
    {
        public static void Register()
        {
            Popups.Register("BuyBoosterPopup", () =>
            {
                GameObject go = Make.Object("BuyBoosterPopup", null, typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup), typeof(Animator));
                BuyBoosterPopup popup = go.AddComponent<BuyBoosterPopup>();
                Make.Set(popup, "m_boosterDatabase", GameplayScene.Database<BoosterDatabase>());
                Make.Set(popup, "m_iconDatabase", GameplayScene.Database<IconDatabase>());
                popup.attachPoint = Make.Object("attachPoint", go.transform).transform;
                return go;
            }, cache: false);
        }

        /// <summary>The HUD's super meter: its activate button calls SuperMeterHud.Click (a click the Editor wired).</summary>
        public static void WireHud(LannodexGameplayHud hud)
        {
            QuameVio.Lannodex.SuperMeterHud super = hud.GetComponentInChildren<QuameVio.Lannodex.SuperMeterHud>();
            Button button = Make.Object("m_superActivateButton", super.transform, typeof(Image), typeof(Button)).GetComponent<Button>();
            Make.Set(super, "m_superActivateButton", button);
            button.onClick.AddListener(super.Click);
            GameplayBoss.Wire(hud);
        }
    }
}
