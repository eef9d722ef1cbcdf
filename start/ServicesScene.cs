// The services' objects in the scenes (issue 8), added by one hook line in each scene's builder: on the collection
// map the free-coins video button (RewardedAdFreeCoins) beside the rewards sequence it pops.
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

namespace Lannodex.Start
{
    public static class ServicesScene
    {
        /// <summary>The collection map's HUD: the free-coins video button (hidden until an ad is ready).</summary>
        public static void Collection(GameObject hud)
        {
            GameObject freeCoins = Make.Object("RewardedAdFreeCoins", hud.transform, typeof(RectTransform));
            freeCoins.SetActive(false);
            RewardedAdFreeCoins ad = freeCoins.AddComponent<RewardedAdFreeCoins>();
            Make.Set(ad, "videoBtn", Make.Object("VideoButton", freeCoins.transform, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>());
            Make.Set(ad, "m_rewardSequenceHud", hud.GetComponentInChildren<RewardsSequenceHud>());
            freeCoins.SetActive(true);
        }
    }
}
