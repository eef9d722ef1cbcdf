using System.Collections;
using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;

public class ReloadOnNewDailyGift : MonoBehaviour
{
    static bool cheatingReported;

    // PUBLIC METHODS
    internal void CheckForNewDailyGift( CollectionHudManager hud)
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(CheckForReloadRoutine(hud));
        }
    }

    // PRIVATE METHODS
    private IEnumerator CheckForReloadRoutine(CollectionHudManager hud)
    {
        var saveService = LannodexSaveService.Instance;
        if (saveService == null || saveService.playerData == null || hud == null)
        {
            LogIt.Error(this, "missing playerData or hud");
            yield break;
        }

        var initialDay = saveService.playerData.dailyGiftStreak;

        while (saveService.playerData != null)
        {
            // If a Gift is available at boot-up, it will load that before Menu or Collection scene.
            // In that case, this ReloadOnNewDailyGift component will be on a force-loaded GameObject.
            // the player data's `dailyGiftStreak` will be off.
            // We should **not** try to reload in that scenario. 
            if (hud.IsGameLaunching)
            {
                yield break;
            }

            var newDailyGiftDay = saveService.playerData.GetDailyGiftDay();
            if (newDailyGiftDay.HasValue)
            {
                if (newDailyGiftDay.Value <= initialDay)
                {
                    if (cheatingReported == false)
                    {
                        LogIt.Error(this, $"How do we have a newDailyGiftDay of {newDailyGiftDay.Value} but our streak was originally already bigger at {initialDay}?");
                        cheatingReported = true;
                    }
                }
                else
                {
                    LogIt.Log(this, "Reloading due to a new Daily Gift day.");
                    ReloadCollectionScene();
                    yield break;
                }
            }

            yield return new WaitForSeconds(1.0f);
        }
    }

    private void ReloadCollectionScene()
    {
        LoadingScreen.LoadLevel("Collection");
    }
}
