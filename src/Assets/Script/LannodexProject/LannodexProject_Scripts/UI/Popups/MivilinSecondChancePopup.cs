/*
 * Drives the popup offered when a level is failed. It shows the coin price of a second chance, the
 * player's coin count, and a free option whose click is forwarded to a single FreebeeEvent
 * listener. Init must be called before showing. It stores the cost and the number of second
 * chances already bought, then picks among three layouts: the non-quest blocks, the quest blocks
 * with the active quest's progress, or the minimap-event text. Within a layout,
 * secondChancesBought picks which one of several block variants is active. Counts beyond the last
 * variant are clamped to it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;

namespace QuameVio.Lannodex
{
    public class MivilinSecondChancePopup : ConfirmCancelPopup
    {
        [SerializeField]
        private Button m_freebeeButton;
        [SerializeField]
        private Text m_playerCoinText;
        [SerializeField]
        private Text m_buySecondLifeCoinsText;
        [SerializeField]
        private GameObject m_questBlock;

        [SerializeField]
        private GameObject[] m_questBlocks;
        [SerializeField]
        private GameObject[] m_noQuestBlocks;

        [SerializeField]
        private GameObject m_questParent;
        [SerializeField]
        private GameObject m_noQuestParent;
        [SerializeField]
        private GameObject m_minimapEventTextObject;

        /// <summary>
        /// Only written through playerCoinCount, which also updates the displayed count.
        /// </summary>
        private int m_playerCoinCount;

        /// <summary>
        /// Instance quest whose progress is compared with the service's saved state. Init
        /// separately checks the static ActivePapaQuest.quest to choose the layout.
        /// </summary>
        public ActivePapaQuest quest;

        public Transform attachPoint;
        public Transform FTUEParent;
        public Image papaQuestIcon;
        public Text papaQuestText;
        public Text FTUEText;
        public Text FTUEName;

        /// <summary>
        /// The Actual coin cost. Do not try to query this directly, equations can change over when we update the constructor for this object.
        /// </summary>
        private int coinsCost, secondChancesBought = 0;

        /// <summary>
        /// Meant to hold one listener; the public add accessor logs an error on a second subscriber
        /// but still adds it.
        /// </summary>
        private event Action m_freebeeEvent;

        public event Action FreebeeEvent
        {
            add
            {
                if (m_freebeeEvent != null)
                {
                    LogIt.Error(this, "Adding another listener to FreebeeEvent");
                }

                m_freebeeEvent += value;
            }
            remove
            {
                m_freebeeEvent -= value;
            }
        }

        /// <summary>
        /// Warns when a listener is still attached, then drops all freebee listeners before the
        /// base class clears its own.
        /// </summary>
        public override void ClearListeners()
        {
            if (m_freebeeEvent != null)
            {
                LogIt.Warn(this, "Listeners still attached on ClearListeners()");
            }

            m_freebeeEvent = null;
            base.ClearListeners();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Removing before adding keeps one click handler even when the popup is enabled
            // several times.
            m_freebeeButton.onClick.RemoveListener(OnFreebeeClicked);
            m_freebeeButton.onClick.AddListener(OnFreebeeClicked);
        }

        /// <summary>
        /// Branch order matters. With no static active quest, only the non-quest blocks show. With
        /// an unfinished quest, the quest blocks and the quest's collected count show. In any other
        /// case, only the non-quest blocks show. The minimap check at the end can override each of
        /// these.
        /// </summary>
        public void Init(int tempCoinsCost, int tempSecondChancesbought)
        {
            coinsCost = tempCoinsCost;
            secondChancesBought = tempSecondChancesbought;
            if (ActivePapaQuest.quest == null)
            {
                // Passing true hides the quest parent and false shows it; the same holds for
                // ShowNonQuestBlock.
                ShowQuestBlock(true);
                ShowNonQuestBlock(false);
                if (m_questBlock == null || m_questBlock.gameObject == null)
                {
                    LogIt.Error(this, "null m_questBlock or gameObject");
                }
                else
                {
                    m_questBlock.gameObject.SetActive(false);
                }
            }
            else if (PapaQuestService.instance != null && !PapaQuestService.instance.hasCompletedQuest)
            {
                if (m_questBlock == null)
                {
                    LogIt.Error(this, "null m_questBlock");
                }
                else
                {
                    m_questBlock.SetActive(true);
                }
                ShowQuestBlock(false);
                ShowNonQuestBlock(true);

                PapaQuestService papaService = PapaQuestService.instance;
                ActivePapaQuest savedQuest = null;
                if (papaService == null)
                {
                    LogIt.Error(this, "null papaService");
                }
                else
                {
                    if (papaQuestIcon == null || ActivePapaQuest.quest == null)
                    {
                        LogIt.Error(this, "null papaQuestIcon or quest");
                    }
                    else
                    {
                        papaQuestIcon.sprite = papaService.GetIcon(ActivePapaQuest.quest.questIcon);
                    }
                    savedQuest = papaService.GetCurrentQuestState();
                }

                // cannot set text = to be quest.getText() because of the weird way we "save" the quest. Make sure
                // you change progress, never getIcon() field in manipulating the quest. The quest's saved progress
                // accurate is saved in a step behind so the (quest.progress - savedQuest.progress) works. 
                if (papaQuestText != null && quest != null && savedQuest != null && Localization.HasTextId("collected"))
                {
                    // Shows the progress made since the saved state, e.g. quest progress 7 against
                    // saved progress 4 gives "3" followed by the localized "collected" text.
                    papaQuestText.text = (quest.progress - savedQuest.progress) + " " + Localization.GetText("collected");
                }
                else
                {
                    bool papaQuestTextIsNull = (papaQuestText == null);
                    bool questIsNull = (quest == null);
                    bool savedQuestIsNull = (savedQuest == null);
                    bool locHasKey = Localization.HasTextId("collected");
                    LogIt.Error(this, "Error getting papa quest text. papaQuestTextIsNull: " + papaQuestTextIsNull + ". questIsNull: " + questIsNull + ". savedQuestIsNull: " + savedQuestIsNull + ". locHasKey: " + locHasKey);
                    if (papaQuestText != null)
                    {
                        papaQuestText.text = string.Empty;
                    }
                }
            }
            else
            {
                if (m_questBlock == null)
                {
                    LogIt.Error(this, "Null m_questBlock");
                }
                else
                {
                    m_questBlock.SetActive(false);
                }

                ShowQuestBlock(true);
                ShowNonQuestBlock(false);
            }

            m_buySecondLifeCoinsText.text = Localization.ConvertInt(coinsCost);

            if (m_minimapEventTextObject != null)
            {
                // Minimap levels hide both quest and non-quest blocks and show only the event
                // text. This only runs when the minimap text object is assigned.
                if (BaseGameInitializer.GetLevelConfiguration<bool>("isMiniMapLevel", false))
                {
                    ShowQuestBlock(true);
                    if (m_questBlock.gameObject != null)
                    {
                        m_questBlock.gameObject.SetActive(false);
                    }

                    m_minimapEventTextObject.SetActive(true);
                    ShowNonQuestBlock(false);
                }
                else
                {
                    m_minimapEventTextObject.SetActive(false);
                }
            }
        }

        #region W/ad
        /// <summary>
        /// Does nothing when no listener is attached.
        /// </summary>
        protected virtual void OnFreebeeClicked()
        {
            if (m_freebeeEvent != null)
            {
                m_freebeeEvent();
            }
        }

        public int playerCoinCount
        {
            get
            {
                return m_playerCoinCount;
            }
            set
            {
                m_playerCoinCount = value;
                m_playerCoinText.text = Localization.ConvertInt(m_playerCoinCount);
            }
        }
        #endregion

        #region W/ad
        public void HideFreebee()
        {
            m_freebeeButton.gameObject.SetActive(false);
        }
        #endregion

        public void OnFTUEClicked()
        {
            if (FTUEParent != null)
            {
                FTUEParent.gameObject.SetActive(false);
            }
        }

        #region Quests
        /// <summary>
        /// Shows the quest parent with exactly one variant active, chosen by secondChancesBought.
        /// The clamp writes back to the field, e.g. with 3 blocks a count of 5 becomes 2 and only
        /// the last block shows.
        /// </summary>
        private void ShowQuestBlock(bool hideAll = false)
        {
            if (hideAll)
            {
                m_questParent.SetActive(false);
                return;
            }

            m_questParent.SetActive(true);

            if (secondChancesBought > m_questBlocks.Length - 1)
            {
                secondChancesBought = m_questBlocks.Length - 1;
            }
            for (int i = 0; i < m_questBlocks.Length; ++i)
            {
                if (i == secondChancesBought)
                {
                    m_questBlocks[i].SetActive(true);
                }
                else
                {
                    m_questBlocks[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Same selection as ShowQuestBlock but over the non-quest variants. The clamp also
        /// persists, so a smaller array here can lower the index used by later calls.
        /// </summary>
        private void ShowNonQuestBlock(bool hideAll = false)
        {
            if (hideAll)
            {
                m_noQuestParent.SetActive(false);
                return;
            }

            m_noQuestParent.SetActive(true);

            // just use the last one.
            if (secondChancesBought > m_noQuestBlocks.Length - 1)
            {
                secondChancesBought = m_noQuestBlocks.Length - 1;
            }

            for (int i = 0; i < m_noQuestBlocks.Length; ++i)
            {
                if (i == secondChancesBought)
                {
                    m_noQuestBlocks[i].SetActive(true);
                }
                else
                {
                    m_noQuestBlocks[i].SetActive(false);
                }

            }
        }
        #endregion
    }
}
