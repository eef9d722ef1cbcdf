/*
 * Shows a one-time popup announcing the booster that unlocks at the player's next level. OnEnter
 * finds that booster by level number and shows the popup only if the booster has a key in
 * PLAYER_PREF_KEYS whose PlayerPrefs flag is still 0; otherwise it finishes. Once the popup opens
 * the flag becomes 1, and confirming closes it and finishes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuameVio.Lannodex
{
    public class UnlockBoosterPopupAction : CollectionAction
    {
        #region Data

        /// <summary>
        /// Per-booster PlayerPrefs flags; a booster missing from this table never gets the popup.
        /// </summary>
        private static readonly Dictionary<BoosterType, string> PLAYER_PREF_KEYS = new Dictionary<BoosterType, string>()
        {
            { BoosterType.RainbowBubble, "RAINBOW_UNLOCK_POPUP_FTUE" },
            { BoosterType.QueueExtend, "QUEUEEXTEND_UNLOCK_POPUP_FTUE" },
            { BoosterType.SuperFill, "SUPERFILL_UNLOCK_POPUP_FTUE" },
            { BoosterType.MoreBubbles, "MOREBUBBLES_UNLOCK_POPUP_FTUE" },
            { BoosterType.HorizontalZap, "HORIZONTAL_UNLOCK_POPUP_FTUE" },
            { BoosterType.VerticalZap, "VERTICAL_UNLOCK_POPUP_FTUE" },
            { BoosterType.ColorClear, "COLORCLEAR_UNLOCK_POPUP_FTUE" },
            { BoosterType.StarShower, "STARSHOWER_UNLOCK_POPUP_FTUE" }
        };

        private NewBoosterUnlockedPopup m_newBoosterPopup;

        #endregion Data

        #region FsmStateAction Methods

        public override void OnEnter()
        {
            base.OnEnter();

            // Completed index 4 gives level number 5, the level whose unlock booster is looked up.
            int currentLevelNumber = saveService.playerData.highestLevelCompletedIndex + 1;
            BoosterType unlockType = boosterDatabase.GetBoosterTypeByUnlockLevel(currentLevelNumber);
            string playerPrefsKey;
            if (unlockType != BoosterType.None && PLAYER_PREF_KEYS.TryGetValue(unlockType, out playerPrefsKey) && PlayerPrefs.GetInt(playerPrefsKey, 0) == 0)
            {
                ShowUnlockPopup(unlockType, playerPrefsKey);
            }
            else
            {
                Finish();
            }
        }

        #endregion FsmStateAction Methods

        #region Private Methods

        private void ShowUnlockPopup(BoosterType unlockType, string playerPrefsKey)
        {
            m_newBoosterPopup = popupService.GetPopup<NewBoosterUnlockedPopup>("NewBoosterPopup");

            string description = boosterDatabase.GetLocalizedDescription(unlockType);
            string boosterName = boosterDatabase.GetLocalizedName(unlockType);
            Sprite icon = IconDatabase.GetIcon(unlockType);

            // A missing name, description or icon finishes without setting the flag, so the popup
            // is tried again on a later entry.
            if (string.IsNullOrEmpty(boosterName))
            {
                LogIt.Error(this, "Unable to get localized name for booster :" + unlockType);
                Finish();
                return;
            }

            if (string.IsNullOrEmpty(description))
            {
                LogIt.Error(this, "Unable to get localized description for booster :" + unlockType);
                Finish();
                return;
            }

            if (icon == null)
            {
                LogIt.Error(this, "Unable to get sprite from icondatabase for booster :" + unlockType);
                Finish();
                return;
            }

            m_newBoosterPopup.UpdateInfo(unlockType, boosterName, description, icon);
            m_newBoosterPopup.ConfirmEvent += HandleClosePopup;
            LogIt.LogFormat("Attempting to open {0} popup.", unlockType.ToString());
            popupService.OpenAndCloseOthers(m_newBoosterPopup);

            // The flag is written as soon as the popup opens, before confirmation, so it counts as
            // shown even if never confirmed.
            PlayerPrefs.SetInt(playerPrefsKey, 1);
            PlayerPrefs.Save();
        }

        private void HandleClosePopup()
        {
            m_newBoosterPopup.ConfirmEvent -= HandleClosePopup;
            popupService.ClosePopup(m_newBoosterPopup);
            Finish();
        }

        #endregion Private Methods
    }
}
