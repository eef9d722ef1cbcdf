/*
 * Counts the bubbles a pop-bubbles level must clear and shows that count in a single objective
 * HUD. Setup accepts only a LannodexBubbleShooter and hides the HUD for every other game mode. For
 * pop-bubbles levels it records the starting count and subscribes to the win event.
 * RefreshBubbleQuantity recounts the board on request, and on a win CheckWinState logs an error if
 * tracked bubbles remain.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio
{
    namespace Lannodex
    {
        public class GameplayBubbleObjectiveHud : MonoBehaviour
        {
            [SerializeField]
            SingleBubbleObjectiveHud m_objectiveHud;

            bool isShown = false;

            LannodexBubbleShooter lannodexShooter;

            /// <summary>
            /// Set once in Setup from the starting board; RefreshBubbleQuantity updates only the
            /// displayed count.
            /// </summary>
            public int TotalTrackedBubbles { get; private set; }

            public void Setup(BubbleShooter.BubbleShooter bubbleShooter)
            {
                lannodexShooter = bubbleShooter as LannodexBubbleShooter;

                if (lannodexShooter == null)
                {
                    string objectType = bubbleShooter != null ? bubbleShooter.GetType().ToString() : "null";
                    Debug.LogError("LannodexGameplayHud expected to receive a LannodexBubbleShooter but instead received " + objectType);
                    return;
                }

                // GameMode is compared as a string against the enum value's name.
                if(lannodexShooter.levelData.GameMode != GameMode.PopBubbles.ToString())
                {
                    Hide();
                }
                else
                {
                    lannodexShooter.WinEventStart += CheckWinState;
                    int numBubbles = GetTrackedBubbleQuantity(lannodexShooter.Board);
                    TotalTrackedBubbles = numBubbles;
                    m_objectiveHud.quantityLeft = numBubbles;
                    Show();
                }
            }


            void Show()
            {
                isShown = true;
                m_objectiveHud.gameObject.SetActive(true);
            }

            void Hide()
            {
                isShown = false;
                m_objectiveHud.gameObject.SetActive(false);
            }

            public void RefreshBubbleQuantity()
            {
                m_objectiveHud.quantityLeft = GetTrackedBubbleQuantity(lannodexShooter.Board);
            }

            /// <summary>
            /// Kept between calls and passed by reference to GetAllCellsNonAlloc, which may replace
            /// it; only its first quantity entries are counted.
            /// </summary>
            IBubble[] tempArray = null;
            int GetTrackedBubbleQuantity(IBoard board)
            {
                int numBubbles = 0;
                int quantity = board.GetAllCellsNonAlloc(ref tempArray);
                // Bounded by both the array length and the returned count, so a buffer larger than
                // the board never reads leftover entries past quantity.
                for (int i = 0; i < tempArray.Length && i < quantity; i++)
                {
                    if(IsTrackedBubble(tempArray[i]))
                    {
                        numBubbles++;
                    }
                }
                return numBubbles;
            }

            bool IsTrackedBubble(IBubble bubble)
            {
                // A bubble counts when its type is one of these fixed ids, or when it is a ghost
                // bubble that is currently invisible.
                if (bubble.bubbleType == 1   ||
                    bubble.bubbleType == 87  ||
                    bubble.bubbleType == 92  || 
                    bubble.bubbleType == 100 ||
                    bubble.bubbleType == 95  || 
                    bubble.bubbleType == 97)
                {
                    return true;
                }

                GhostBubble ghost = bubble as GhostBubble;
                if (ghost && ghost.IsInvisible)
                {
                    return true;
                }

                return false;
            }

            private void CheckWinState()
            {
                // Only logs; it neither stops nor changes the win.
                if(m_objectiveHud.quantityLeft > 0)
                {
                    LogIt.Error(this, "Game won with " + m_objectiveHud.quantityLeft + " remaining. Level " + lannodexShooter.levelIndex);
                }
            }
        }
    }
}
