/*
 * Supplies the game-specific settings read by the base purchase-service initializer: a fixed list
 * of product ids, the decrypted Android key, and a receipt validator. At startup, a static method
 * marked with RuntimeInitializeOnLoadMethod creates a GameObject, adds this component to it and
 * stores it in the base class's Instance.
 */
using QuameVio.Purchasing;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class LannodexPurchaseServiceInitializer : BasePurchaseServiceInitializer
    {
        /// <summary>
        /// Decrypted on every read of AndroidIapKey; the result is not cached.
        /// </summary>
        private const string EncryptedKey = "ENCRYPTED_ANDROID_IAP_KEY_PLACEHOLDER";

        protected override string[] Skus
        {
            get
            {
                // A new array is built on each read, so callers never share or change one list.
                return new[]
                {
                    "com.telbetra.smurfslostvillage.coinpack1",
                    "com.telbetra.smurfslostvillage.coinpack2",
                    "com.telbetra.smurfslostvillage.coinpack3",
                    "com.telbetra.smurfslostvillage.coinpack4",
                    "com.telbetra.smurfslostvillage.coinpack5",
                    "com.telbetra.smurfslostvillage.coinpack6",
                    "com.telbetra.smurfslostvillage.coinpack1b",
                    "com.telbetra.smurfslostvillage.coinpack2b",
                    "com.telbetra.smurfslostvillage.coinpack3b",
                    "com.telbetra.smurfslostvillage.coinpack4b",
                    "com.telbetra.smurfslostvillage.coinpack5b",
                    "com.telbetra.smurfslostvillage.coinpack6b",
                    "com.telbetra.smurfslostvillage.coinpack7b",
                    "com.telbetra.smurfslostvillage.coinpack8b",
                    "com.telbetra.smurfslostvillage.combo1",
                    "com.telbetra.smurfslostvillage.combo2",
                    "com.telbetra.smurfslostvillage.combo3",
                    "com.telbetra.smurfslostvillage.startercombo1",
                    "com.telbetra.smurfslostvillage.startercombo2",
                    "com.telbetra.smurfslostvillage.startercombo3",
                    "com.telbetra.smurfslostvillage.payersale1",
                    "com.telbetra.smurfslostvillage.payersale2",
                    "com.telbetra.smurfslostvillage.payersale3",
                    "com.telbetra.smurfslostvillage.payersale4",
                    "com.telbetra.smurfslostvillage.payersale5",
                    "com.telbetra.smurfslostvillage.payersale6",
                    "com.telbetra.smurfslostvillage.payersale7",
                    "com.telbetra.smurfslostvillage.payersale8",
                    "com.telbetra.smurfslostvillage.payersale9",
                    "com.telbetra.smurfslostvillage.payersale10",
                    "com.telbetra.smurfslostvillage.payersale11",
                    "com.telbetra.smurfslostvillage.payersale12",
                    "com.telbetra.smurfslostvillage.payersale13",
                    "com.telbetra.smurfslostvillage.payersale14",
                    "com.telbetra.smurfslostvillage.payersale15",
                    "com.telbetra.smurfslostvillage.payersale16",
                    "com.telbetra.smurfslostvillage.nonpayersale1",
                    "com.telbetra.smurfslostvillage.nonpayersale2",
                    "com.telbetra.smurfslostvillage.nonpayersale3",
                    "com.telbetra.smurfslostvillage.nonpayersale4",
                    "com.telbetra.smurfslostvillage.nonpayersale5",
                    "com.telbetra.smurfslostvillage.nonpayersale6",
                    "com.telbetra.smurfslostvillage.nonpayersale7",
                    "com.telbetra.smurfslostvillage.nonpayersale8",
                    "com.telbetra.smurfslostvillage.starterpack",
                    "com.telbetra.smurfslostvillage.whalepack2",
                    "com.telbetra.smurfslostvillage.whalepack1",
                    "com.telbetra.smurfslostvillage.vippack1",
                    "com.telbetra.smurfslostvillage.vippack1b",
                    "com.telbetra.smurfslostvillage.vippack1c",
                    "com.telbetra.smurfslostvillage.vippack2",
                    "com.telbetra.smurfslostvillage.vippack2b",
                    "com.telbetra.smurfslostvillage.vippack2c",
                    "com.telbetra.smurfslostvillage.vippack3",
                    "com.telbetra.smurfslostvillage.vippack3b",
                    "com.telbetra.smurfslostvillage.vippack3c",
                    "com.telbetra.smurfslostvillage.vippack4",
                    "com.telbetra.smurfslostvillage.vippack4b",
                    "com.telbetra.smurfslostvillage.vippack4c",
                    "com.telbetra.smurfslostvillage.locationpack1",
                    "com.telbetra.smurfslostvillage.locationpack2",
                    "com.telbetra.smurfslostvillage.locationpack3"
                };
            }
        }

        private const string LannodexBubbleStoryBundleId = "com.telbetra.smurfslostvillage";
        private const string LannodexBubbleStoryQuameVioBundleId = "com.tictocgames.lannodex";

        protected override string AndroidIapKey
        {
            get
            {
                // Any other identifier is only logged. Both recognized ids and unrecognized ones
                // get the same key.
                if (Application.identifier != LannodexBubbleStoryBundleId &&
                    Application.identifier != LannodexBubbleStoryQuameVioBundleId)
                {
                    global::LogIt.Error(this, "MbIapServiceInitializer does not recognize bundle id " +
                                      Application.identifier + ". Setting up for Lannodex");
                }
                return Encryption.Decrypt(EncryptedKey);
            }
        }

        protected override IReceiptValidator ReceiptValidator
        {
            // A new validator is created on each read. It keeps no state of its own, so separate
            // instances behave the same.
            get { return new LannodexReceiptValidator(); }
        }

        /// <summary>
        /// Unity calls this static method once when the game loads, after the first scene loads by
        /// default, so no scene object is needed.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void CreateInstance()
        {
            // A second run only logs. It still creates another GameObject and replaces Instance,
            // and the earlier object stays in the scene.
            if (Instance != null)
            {
                global::LogIt.Error("MbIapServiceInitializer", "CreateInstance is running twice!");
            }
            GameObject go = new GameObject("LannodexPurchaseServiceInitializer");
            Instance = go.AddComponent<LannodexPurchaseServiceInitializer>();
        }
    }
}
