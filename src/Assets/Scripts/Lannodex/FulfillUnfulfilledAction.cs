/*
 * Grants rewards for purchases the store reports as unfulfilled, handling one product at a time
 * from the head of a list. For each product with a valid id and reward data, the IAP reward
 * sequence runs; its callback marks the purchase fulfilled, clears the deep-link reward amount and
 * moves to the next item. Products that fail a check are dropped without being fulfilled, and the
 * action finishes once the list is empty.
 */
using System;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using HutongGames.PlayMaker;
using QuameVio.Purchasing;
using UnityEngine.Purchasing;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class FulfillUnfulfilledAction : CollectionAction
    {
        private PurchaseSuccessPopup popup;
        /// <summary>
        /// Processed front to back; index 0 is always the product currently being handled.
        /// </summary>
        private List<Product> toFulfill;


        public override void OnEnter()
        {
            base.OnEnter();
            toFulfill = PurchaseService.Instance.GetUnfulfilledProducts();
            if (toFulfill == null || toFulfill.Count <= 0)
            {
                Finish();
                return;
            }

            FullFillProduct();
        }

        private void FullFillProduct()
        {
            // Input is restored in RewardSequenceDoneCallback.
            InputLocker.allowedInputs = InputLocker.Inputs.NONE;

            Product product = toFulfill[0];
            if (product == null || product.definition == null || string.IsNullOrEmpty(product.definition.id))
            {
                LogIt.Error(this, "missing sku");
                FinishFullFillment();
                return;
            }

            string sku = product.definition.id;
            RewardData rewardData = Sony.Analytics.GetRewardDataForIAP(sku);
            // An empty booster list is treated as a failed lookup.
            if (rewardData.boosters.Count <= 0)
            {
                LogIt.Error(this, "failed to Sony.Analytics.GetRewardDataForIAP(" + sku + ")");
                FinishFullFillment();
                return;
            }

            hud.rewardSequenceHud.PopRewards(rewardData, RewardSequenceType.IAP, string.Empty, false, RewardSequenceDoneCallback);
        }

        private void FinishFullFillment()
        {
            // Removal happens for both fulfilled and skipped products, so the loop always advances
            // and ends.
            toFulfill.RemoveAt(0);
            if(toFulfill.Count > 0)
            {
                FullFillProduct();
            }
            else
            {
                Finish();
            }
        }
        
        private void RewardSequenceDoneCallback()
        {
            InputLocker.Reset();
            Product product = toFulfill[0];
            IPurchaseService purchaseService = PurchaseService.Instance;
            if (purchaseService == null)
            {
                LogIt.Error(this, "null purchaseService");
            }
            else
            {
                purchaseService.FulfillUnfulfilled(product);
            }

            Sony.Deeplinks.ClearRewardAmount(product.definition.id);

            FinishFullFillment();
        }
    }
}
