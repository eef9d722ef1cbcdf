/*
 * Reads and changes the player's coin balance, which is stored in the save service's player data.
 * Each change is recorded as a transaction whose id is the current UTC ticks joined to the
 * effector name. After each change, the new total is sent through the CoinCountChanged event of
 * the MivilinInventory found in the scene. An analytics event is also sent unless the effector is
 * IGNORE. RemoveCoins also reports when the balance drops below 1000 coins and below the
 * LOW_COIN_THRESHOLD constant.
 */
using System;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class MivilinInventory : MonoBehaviour
    {
        public event System.Action<int> CoinCountChanged; 
        /// <summary>
        /// Logs an error when the instance is null but still returns it.
        /// </summary>
        private static LannodexSaveService saveService
        {
            get
            {
                if (LannodexSaveService.Instance == null)
                    LogIt.Error(typeof(MivilinInventory).Name, "null LannodexSaveService.Instance");

                return LannodexSaveService.Instance;
            }
        }

        /// <summary>
        /// Current coin count
        /// </summary>
        public int coinCount
        {
            // Returns -1 instead of throwing when the save service or its player data is missing,
            // or when the read fails. Callers should treat -1 as an unknown count.
            get
            {
                try
                {
                    if (gameObject == null)
                    {
                        LogIt.Error(this, "null gameObject");
                        return -1;
                    }
                    
                    if (saveService == null)
                    {
                        UnityEngine.Debug.LogError("MivilinInventory cannot find MivilinSaveService.");
                        return -1;
                    }
                    if (saveService.playerData == null)
                    {
                        UnityEngine.Debug.LogError("MivilinInventory got a null playerData from MivilinSaveService.");
                        return -1;
                    }
                    return saveService.playerData.GetCoins();
                }
                catch (Exception e)
                {
                    LogIt.Error(this, "Received exception " + e);
                    return -1;
                }
            }
        }

        /// <summary>
        /// Adds a coin transaction
        /// </summary>
        public static int AddCoins(int amountToAdd, CoinEffector effector)
        {
            // A zero or negative amount is only logged; the transaction is still recorded with
            // that amount.
            if (amountToAdd <= 0)
            {
                LogIt.Error(typeof(MivilinInventory).Name, "AddCoins with effector " + effector + " is being used to remove coins.");
            }
            
            var id = DateTimeOffset.UtcNow.UtcTicks + "-" + effector;
            saveService.playerData.AddCoinTransaction(id, amountToAdd);
            int newCoinCount = saveService.playerData.GetCoins();
            DispatchCoinCountChanged(newCoinCount);
            if(effector != CoinEffector.IGNORE)
                Sony.Analytics.Coins_Event(effector, amountToAdd, string.Empty);
            return newCoinCount;
        }

        public static void DispatchCoinCountChanged(int newCoinCount)
        {
            // Only the single object returned by FindObjectOfType is notified. If no
            // MivilinInventory is in the scene, the change is not announced.
            var smurfyInventory = UnityEngine.Object.FindObjectOfType<MivilinInventory>();
            if (smurfyInventory != null && smurfyInventory.CoinCountChanged != null)
            {
                smurfyInventory.CoinCountChanged(newCoinCount);   
            }

        } 
        /// <summary>
        /// Removes a coin transaction
        /// </summary>
        public static int RemoveCoins(int amountToRemove, CoinEffector effector, string details = null)
        {
            int threshold = GameConstants.GetInt("LOW_COIN_THRESHOLD");

            int before = saveService.playerData.GetCoins();
            var id = DateTimeOffset.UtcNow.UtcTicks + "-" + effector;
            saveService.playerData.AddCoinTransaction(id, -amountToRemove);
            int after = saveService.playerData.GetCoins();

            DispatchCoinCountChanged(after);
            if (effector != CoinEffector.IGNORE)
                Sony.Analytics.Coins_Event(effector, -amountToRemove, details);
            // Fires only when the balance crosses the line. Going from 1200 to 900 reports
            // BELOW_1000 with 900, but going from 900 to 800 reports nothing.
            if (before >= 1000 && after < 1000)
                Sony.Analytics.Coins_Event(CoinEffector.BELOW_1000, after, effector.ToString());
            // Uses the same crossing check against the threshold. With a threshold of 100, going
            // from 150 to 80 requests the low-coins message; a later drop from 80 to 40 does not.
            if (saveService.playerData.GetCoins() <= threshold && before > threshold)
                Sony.IAM.Request("iam.lowCoinsReached");

            // Adds the requested amount to the running total of soft currency spent.
            UserLevelStats.currencySpentSoft += amountToRemove;
            return after;
        }
    }
}
