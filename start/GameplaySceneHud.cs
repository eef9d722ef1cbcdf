// The "LannodexGameplay" scene's HUD (see GameplayScene): the pause button, the objective counters, the super meter,
// the booster bar and the boss meters, each a child holding the game's component.
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

namespace Lannodex.Start
{
    /// <summary>
    /// Builds the gameplay HUD as one root object with a child GameObject per sub-HUD, then hands
    /// each child's component to the root's LannodexGameplayHud through Make.Set, so the root ends
    /// up holding every piece.
    /// </summary>
    public static class GameplayHud
    {
        public static LannodexGameplayHud Build()
        {
            // The root is created with Canvas, CanvasGroup and Animator, so the GetComponent calls
            // just below find them; AnimatorPopup and LannodexGameplayHud are added afterwards on
            // the same object.
            GameObject go = Make.Object("LannodexGameplayHud", null, typeof(Canvas), typeof(CanvasGroup), typeof(Animator));
            AnimatorPopup animatorPopup = go.AddComponent<AnimatorPopup>();
            LannodexGameplayHud hud = go.AddComponent<LannodexGameplayHud>();
            hud.canvas = go.GetComponent<Canvas>();
            hud.canvasGroup = go.GetComponent<CanvasGroup>();
            hud.animatorPopup = animatorPopup;
            QuameVio.Lannodex.SuperMeterHud super = Child<QuameVio.Lannodex.SuperMeterHud>("SuperMeterHud", go);
            Make.Set(super, "m_fillMeter", Child<ImageFillMeter>("m_fillMeter", super.gameObject));
            Make.Set(hud, "m_superMeter", super);
            InGameBoosterHud boosters = Child<InGameBoosterHud>("InGameBoosterHud", go);
            Make.Set(boosters, "m_boosterDatabase", GameplayScene.Database<BoosterDatabase>());
            // Each name is used twice, as the child's object name and as the field it is set into,
            // so every entry must match a field of InGameBoosterHud.
            foreach (string button in new[] { "m_rainbowBubbleButton", "m_verticalZapButton", "m_horizontalZapButton", "m_colorClearButton" })
            {
                Make.Set(boosters, button, Child<BoosterButton>(button, boosters.gameObject));
            }
            Make.Set(hud, "m_inGameBoosterHud", boosters);
            Make.Set(hud, "m_boosterDatabase", GameplayScene.Database<BoosterDatabase>());
            Make.Set(hud, "m_iconDatabase", GameplayScene.Database<IconDatabase>());
            BossHud boss = Child<BossHud>("BossHud", go);
            // The boss HUD takes an array of life meters; only one meter child is made and wrapped
            // in a one-element array.
            Make.Set(boss, "m_bossLifeMeters", new[] { Child<ImageFillMeter>("BossLifeMeter", boss.gameObject) });
            Make.Set(hud, "m_bossHud", boss);
            GameplayItemObjectiveHud items = Child<GameplayItemObjectiveHud>("GameplayItemObjectiveHud", go);
            // Two objective slots, Objective1 and Objective2, assigned straight to the public
            // field rather than through Make.Set.
            items.m_objectiveHuds = new[] { Child<SingleItemObjectiveHud>("Objective1", items.gameObject), Child<SingleItemObjectiveHud>("Objective2", items.gameObject) };
            Make.Set(hud, "m_itemObjectiveHud", items);
            GameplayBubbleObjectiveHud bubbles = Child<GameplayBubbleObjectiveHud>("GameplayBubbleObjectiveHud", go);
            Make.Set(bubbles, "m_objectiveHud", Child<SingleBubbleObjectiveHud>("Objective", bubbles.gameObject));
            Make.Set(hud, "m_bubbleObjectiveHud", bubbles);
            return hud;
        }

        /// <summary>
        /// Creates a GameObject called name under parent with T as its component and returns that
        /// component; parent must not be null, since its transform is read.
        /// </summary>
        static T Child<T>(string name, GameObject parent) where T : Component
        {
            return Make.Object(name, parent.transform, typeof(T)).GetComponent<T>();
        }
    }
}
