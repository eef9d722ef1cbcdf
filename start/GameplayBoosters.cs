// The booster popups the gameplay scene opens (see GameplayBubbles.Register): BuyBoosterPopup (a booster for coins, from the
// booster bar, the super meter and the level info popup's pre-level boosters) and PurchaseSuccessPopup after a purchase.
using System.Collections.Generic;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using QuameVio.ToolTips;
using StandIn;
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
            Host.RegisterPrefab(LockedToolTip, () =>
            {
                GameObject go = Make.Object("BoosterLockedToolTip", null, typeof(RectTransform), typeof(ToolTipText));
                go.GetComponent<ToolTipText>().toolTipText = Make.Object("Text", go.transform, typeof(RectTransform), typeof(Text), typeof(TextWithFieldLocalizer)).GetComponent<TextWithFieldLocalizer>();
                return go;
            });
        }

        const string LockedToolTip = "Prefabs/Gameplay/BoosterLockedToolTip";

        /// <summary>The scene's tool tips: a locked booster button (booster bar, level info popup) shows BoosterLockedToolTip.</summary>
        public static void ToolTips(GameObject services)
        {
            ToolTipService toolTips = Make.Object("ToolTipService", services.transform, typeof(RectTransform)).AddComponent<ToolTipService>();
            Make.Set(toolTips, "m_toolTipPrefabs", new List<ToolTipBase> { Resources.Load<ToolTipText>(LockedToolTip) });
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
