/*
 * Shows the coin count of a MivilinInventory and forwards coin-shop button clicks. While enabled,
 * it listens to the inventory's CoinCountChanged and to the shop button, and it stops listening on
 * disable. Assigning inventory moves those listeners to the new inventory and refreshes the
 * display at once. A click raises CoinShopRequested only when the network is reachable and
 * purchasing is enabled; otherwise it triggers the generic no-internet error.
 */
using System;
using QuameVio.BubbleShooter;
using QuameVio.Purchasing;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace QuameVio
{
    namespace Lannodex
    {
        [RequireComponent(typeof(UITextInteger))]
        public class CoinCountHud : MonoBehaviour
        {
            [FormerlySerializedAs("m_smurfberryText")]
            [SerializeField]
            UITextInteger m_coinCountText;

            [SerializeField]
            Button m_coinShopButton;

            [SerializeField]
            MivilinInventory m_inventory;

            [SerializeField]
            Animator m_collectAnim;

            [SerializeField]
            string m_collectAnimName = "Hit";

            /// <summary>
            /// Guards Bind so repeated OnEnable calls or inventory assignments never add the button
            /// listener twice; Unbind clears it.
            /// </summary>
            bool m_bound;

            public event Action CoinShopRequested;

            public MivilinInventory inventory
            {
                get
                {
                    return m_inventory;
                }
                set
                {
                    Unbind();
                    m_inventory = value;
                    Bind();
                    // Start is called directly so the new inventory's count shows at once instead
                    // of at its next change.
                    Start();
                }
            }

            public void PlayCoinCollectAnim()
            {
                m_collectAnim.SetTrigger(m_collectAnimName);
            }

            private void Awake()
            {
                // Falls back to the required UITextInteger on this object when the field is
                // unassigned.
                if(m_coinCountText == null)
                {
                    m_coinCountText = GetComponent<UITextInteger>();
                }
            }

            void Start()
            {
                // Without an inventory the text is left unchanged until one is assigned.
                if(m_inventory != null)
                {
                    m_coinCountText.amount = m_inventory.coinCount;
                    m_coinCountText.SetInitialValue(m_inventory.coinCount);
                }
            }

            void OnEnable()
            {
                Bind();
            }

            void Bind()
            {
                if(m_bound)
                {
                    return;
                }

                // With no inventory nothing is bound and m_bound stays false, so the next Bind
                // tries again.
                if(m_inventory != null)
                {
                    //Unbind in case it hasn't been properly cleared.
                    m_inventory.CoinCountChanged -= HandleNewCoinCount;
                    m_inventory.CoinCountChanged += HandleNewCoinCount;
                    m_coinShopButton.onClick.AddListener(HandleCoinShopButtonClicked);
                    m_bound = true;
                }
            }

            void Unbind()
            {
                if(m_inventory != null)
                {
                    m_inventory.CoinCountChanged -= HandleNewCoinCount;
                }
                m_coinShopButton.onClick.RemoveListener(HandleCoinShopButtonClicked);
                m_bound = false;
            }

            void OnDisable()
            {
                Unbind();
            }

            private void HandleCoinShopButtonClicked()
            {
                NetworkReachability currentInternetReachability = Application.internetReachability;
                bool noInternet = currentInternetReachability == NetworkReachability.NotReachable;
                // An unreachable network and disabled purchasing both lead to the same no-internet
                // error.
                if (noInternet || !PurchaseService.Instance.PurchaseEnabled())
                {
                    NetworkServiceErrorHandler.CallGenericNoInternetEvent(null);
                }
                else
                {
                    LogIt.Log(this, "CoinCountHud click detected.");

                    if (CoinShopRequested != null)
                    {
                        CoinShopRequested();
                    }
                }
            }
            private void HandleNewCoinCount(int newCount)
            {
                // Only amount changes here; the initial value is set only in Start.
                m_coinCountText.amount = newCount;
            }
        }
    }
}
