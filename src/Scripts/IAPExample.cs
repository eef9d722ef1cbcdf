/*
 * Draws a debug panel on each OnGUI pass. It shows whether PurchaseService reports purchasing as
 * enabled, lets the user start a purchase of the serialized product ID, and shows the result. The
 * buy button calls PurchaseService.Instance.PurchaseProduct with a callback that records status
 * text, clears the busy flag and stores the fulfillment action it receives. While that action is
 * stored, a Fulfill button appears that runs it once. All state lives in fields because OnGUI
 * rebuilds the whole panel on every call.
 */
using UnityEngine;

namespace QuameVio.Purchasing.Example
{
    public class IAPExample : MonoBehaviour
    {
        /// <summary>
        /// Latches true on the first frame purchasing is enabled and is never reset, so the buy
        /// button stays reachable afterwards.
        /// </summary>
        private bool m_initReturned = false;
        /// <summary>
        /// Set when a purchase starts and cleared only by the completion callback; while set, a
        /// placeholder replaces the buy button so no second purchase starts.
        /// </summary>
        private bool m_buyActive = false;
        /// <summary>
        /// Holds the action from the last completion callback until the Fulfill button runs it;
        /// null means there is nothing to fulfill.
        /// </summary>
        private System.Action FulfillmentAction = null;
        
        [SerializeField]
        private string m_testProductID = "com.telbetra.smurfslostvillage.coinpack1";
        private string m_initStatus = "Not inited yet";
        private string m_purchaseStatus = "Not tried.";
        private string m_purchaseResult = "no result";

        private void OnGUI()
        {
            int buttonHeight = 60;
            int curY = 0;
            int curX = 0;

            curY += 30;
            curX += 30;

            //initialize
            //===================================================
            if (!PurchaseService.Instance.PurchaseEnabled())
            {
                // Empty button bodies make these buttons display state only; clicking them does
                // nothing.
                if (GUI.Button(new Rect(curX, curY, 150, buttonHeight), "Waiting for init."))
                {
                }

                m_initStatus = "Waiting for Init";
            }
            else
            {
                if (GUI.Button(new Rect(curX, curY, 150, buttonHeight), "Inited"))
                {
                }

                m_initReturned = true;
                m_initStatus = "Initialization complete";
            }

            // With curX starting at 30, the label lands at x = 210, and its value at 270.
            curX += (buttonHeight * 3);
            GUI.Label(new Rect(curX, curY, 70, buttonHeight), "STATUS:");

            curX += buttonHeight;
            GUI.Label(new Rect(curX, curY, 300, buttonHeight), m_initStatus);

            curX = 30;
            curY += (buttonHeight * 2);

            //purchase
            //===================================================
            if (!m_initReturned)
            {
                if (GUI.Button(new Rect(curX, curY, 150, buttonHeight), "Wait for Init"))
                {
                }
            }
            else if (m_buyActive)
            {
                if (GUI.Button(new Rect(curX, curY, 150, buttonHeight), "Wait for Purchase"))
                {
                }
            }
            else if (GUI.Button(new Rect(curX, curY, 150f, buttonHeight), "Buy Test"))
            {
                m_buyActive = true;
                m_purchaseStatus = "Running right now";

                System.Action<string, UnityEngine.Purchasing.Product, bool, System.Action> purchaseCompleteCallback =
                    (string sku, UnityEngine.Purchasing.Product product, bool wasSuccessful, System.Action fulfillmentAction) => {
                    LogIt.Log("Purchase Product - wasSuccessful: " + wasSuccessful + ". sku: " + sku + ". product: " + product);

                    m_purchaseStatus = "Result wasSuccessful: " + wasSuccessful;
                    m_purchaseResult = product.ToString();
                    m_buyActive = false;

                    FulfillmentAction = fulfillmentAction;
                };

                PurchaseService.Instance.PurchaseProduct(m_testProductID, purchaseCompleteCallback);
            }

            curX += 200;
            GUI.Label(new Rect(curX, curY, 100, buttonHeight), "PURCHASE:");

            curX += buttonHeight;
            GUI.Label(new Rect(curX, curY, 300, buttonHeight), m_purchaseStatus);

            curX = 50;
            curY += buttonHeight * 2;
            GUI.Label(new Rect(curX, curY, 200, buttonHeight), "PURCHASE DATA:");

            curY += buttonHeight;
            GUI.Label(new Rect(curX, curY, 800, buttonHeight * 4), m_purchaseResult);

            if (FulfillmentAction != null)
            {
                curY += buttonHeight;

                if (GUI.Button(new Rect(curX, curY, 150, buttonHeight), "Fulfill"))
                {
                    FulfillmentAction();
                    // Cleared right after running, so the button disappears on the next pass and
                    // the action cannot run twice.
                    FulfillmentAction = null;

                    LogIt.Log(this, "Fulfilled last purchase! Should now be able to purchase again.");
                }
            }
        }
    }
}
