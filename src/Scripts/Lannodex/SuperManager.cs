using System;
using System.Collections;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex.Bubbles;
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class SuperManager : MonoBehaviour
    {
        public enum PopOrDrop
        {
            Unknown,
            Pop,
            Drop,
        }

        public event Action<float> SuperValueUpdated
        {
            add
            {
                // Just let our super container be the backing event, to keep it simple--the listeners don't know the difference.
                m_superContainer.SuperFillChanged += value;
            }
            remove
            {
                m_superContainer.SuperFillChanged -= value;
            }
        }

        public event Action SuperActivatedEvent;

        public event Action SuperCompletelyFilled;

        public bool supersAreEnabled { get; private set; }

        public BubbleColorMask superColor { get; private set; }

        public float fillValue
        {
            get { return m_superContainer.fillValue; }
        }

        public string superType { get; private set; }

        public void PlaySuperAnim(IBubble poppedSuperBubble)
        {
            if (m_mivilinBoard.mivilinAnim != null)
            {
                m_mivilinBoard.mivilinAnim.Super();
            }
        }

        [SerializeField]
        private AudioClip m_superSfx;

        private SuperFillContainer m_superContainer;
        private MivilinBoard m_mivilinBoard;
        private BubbleQueue m_bubbleQueue;
        private BubbleLauncher m_bubbleLauncher;
        private WaitForSeconds m_superfillUIDelay = new WaitForSeconds(1.3f);


        /// <summary>
        /// Plays the sound effect (if it hasn't been played in the last second) of the super meter being filled to 100%.
        /// </summary>
        private void PlaySuperMeterFilledSfx()
        {
            if (m_superSfx == null)
            {
                LogIt.Error("SuperManager", "Missing m_superSfx");
                return;
            }
            AudioManager.instance.PlaySFXOnceWithinOneSecond(m_superSfx);
        }

        public void Init(BubbleQueue bubbleQueue, BubbleLauncher bubbleLauncher)
        {
            m_superContainer = new SuperFillContainer();
            m_bubbleQueue = bubbleQueue;
            m_bubbleLauncher = bubbleLauncher;
        }

        public void ActivateSuper()
        {
            if (m_superContainer.fillValue < 1f)
            {
                return;
            }

            var bubbleType = GetSuperBubbleType(superType);

            m_bubbleQueue.InsertBubbleInQueue(bubbleType);

            m_bubbleQueue.Reposition();
            m_bubbleQueue.bubbleCount = m_bubbleQueue.bubbleCount + 1;
            m_superContainer.Reset();

            if (SuperActivatedEvent != null)
            {
                SuperActivatedEvent();
            }

            if (m_mivilinBoard != null && m_mivilinBoard.mivilinSfxSuper != null)
            {
                AudioManager.instance.PlaySoundEffect(m_mivilinBoard.mivilinSfxSuper);
            }
        }

        public static int GetSuperBubbleType(string superType)
        {
            // The bubble IDs for the supers match the fire mode IDs for fire modes.
            switch (superType)
            {
                case "Bomb":
                {
                    return (int)FireMode.Bomb;
                }
                case "Bounce":
                {
                    return (int)FireMode.Bounce;
                }
                case "North":
                {
                    return (int)FireMode.North;
                }
                case "V Split":
                {
                    return (int)FireMode.VSplit;
                }
            }
            LogIt.Error("SuperManager", "SuperManager does not recognize superType " + superType);
            return -1;
        }

        public void IncrementSuperIfNeeded(IBubble droppedOrPoppedBubble, PopOrDrop popOrDrop)
        {
            if (CanFillSuperMeter(droppedOrPoppedBubble, popOrDrop))
            {
                // Save off our current fill level, because we're going to delay until the popping animation has finished 
                // before updating the UI.
                float prevFillVal = m_superContainer.fillValue;
                m_superContainer.Increment();

				StartCoroutine(DelaySuperFillValChangedEvent(prevFillVal));
            }
        }

        // A heuristic to determine whether or not we should add to the meter on a pop on a DoubleColorBubble.
        public bool CanFillSuperMeter(IBubble droppedOrPoppedBubble, PopOrDrop popOrDrop)
        {
            bool colorCanFillSuperMeter;

            // If the last bubble shot was a chain reaction bubble (like the bomb or bounce Super Bubble), then we don't
            // want to add to our Super at all.
            if (m_bubbleLauncher.lastBubbleShot == null ||
                m_bubbleLauncher.lastBubbleShot.bubbleType == (int)FireMode.Bomb     ||
                m_bubbleLauncher.lastBubbleShot.bubbleType == (int)FireMode.North    ||
                m_bubbleLauncher.lastBubbleShot.bubbleType == (int)FireMode.VSplit   ||
                m_bubbleLauncher.lastBubbleShot.bubbleType == (int)FireMode.Bounce)
            {
                return false;
            }
            var oldSuperFillVal = m_superContainer.fillValue;

            colorCanFillSuperMeter = superColor != BubbleColorMask.None && droppedOrPoppedBubble.bubbleColorMask == superColor;

            if (droppedOrPoppedBubble is GhostBubble)
            {
                colorCanFillSuperMeter = false;
            }

            if (!colorCanFillSuperMeter)
            {
                // If we just popped a DoubleColorBubble then there's some special rules about whether we want to add a point.
                var doubleColorBubble = droppedOrPoppedBubble as DoubleColorBubble;
                if (doubleColorBubble != null)
                {
                    switch (popOrDrop)
                    {
                        case PopOrDrop.Pop:
                            // We add a 2-colored bubble to the meter on a pop only where the shot bubble matches 
                            // the super color.
                            colorCanFillSuperMeter = 
                                m_bubbleLauncher.lastBubbleShot.bubbleColorMask == superColor &&
                                (bool)doubleColorBubble && 
                                // protect against the popping of units that aren't primary colors.
                                superColor != BubbleColorMask.None;
                            break;
                        case PopOrDrop.Drop:
                            // We only add bubbles on drops if one of the colors of the bubble matches the super color.
                            if (doubleColorBubble.bubbleColorMask.HasAtLeastOneColor(superColor) &&
                                // protect against the popping of units that aren't primary colors.
                                superColor != BubbleColorMask.None)
                            {
                                colorCanFillSuperMeter = true;
                            }
                            break;
                        default: 
                            LogIt.Error(this, "unexpected popOrDrop " + popOrDrop);
                            break;
                    }

                }
            }

			if (supersAreEnabled && colorCanFillSuperMeter)
			{
				return true;
			}

            return false;

        }

        private IEnumerator DelaySuperFillValChangedEvent(float previousFillValue)
        {
            yield return m_superfillUIDelay;

            if (previousFillValue < 1f && m_superContainer.fillValue >= 1f)
            {
                // We just crossed the invisible line where the super meter was full.
                PlaySuperMeterFilledSfx();
                if (SuperCompletelyFilled != null)
                {
                    SuperCompletelyFilled();
                }
            }

            if (supersAreEnabled)
            {
                m_superContainer.DispatchChangedEvent();
            }

        }

        public void LoadSuperStuff(ILevelData lannodexLevelData, MivilinBoard sBoard, int levelIndex)
        {
            superType = lannodexLevelData.LannodexData.SuperType;
            m_mivilinBoard = sBoard; 
            m_mivilinBoard.ShowSuperMivilinAnim(superType);

            supersAreEnabled = !string.IsNullOrEmpty(superType) && superType != "None";

            int bubblesNeededForSuper = lannodexLevelData.LannodexData.SuperBubblesRequired;

            // During client facing tests, it was ridiculous how many levels got through without any supers. So trying to make 
            // Supers more common during client facing tests.
            // -1 is the level index for a client-facing client test.
			if (levelIndex == -1)
			{
				supersAreEnabled = true;
                
			}

            if (supersAreEnabled)
            {
                var superColor = lannodexLevelData.LannodexData.SuperColor;
                if (!string.IsNullOrEmpty(superColor) && Enum.IsDefined(typeof(BubbleColorMask), superColor))
                {
                    this.superColor = (BubbleColorMask)Enum.Parse(typeof (BubbleColorMask), superColor);
                }
                else
                {
                    LogIt.Warn("How are supers enabled but we have no super color? Old level?");
                }
            }


			m_superContainer.bubblesNeededForSuper = bubblesNeededForSuper;
			m_superContainer.Reset();

        }

		public void Fill()
		{
            // Save off our current fill level, because we're going to delay until the popping animation has finished 
            // before updating the UI.
            float prevFillVal = m_superContainer.fillValue;
		    m_superContainer.Fill();
		    if (prevFillVal < 1f && m_superContainer.fillValue >= 1f)
		    {
                PlaySuperMeterFilledSfx();
                if (SuperCompletelyFilled != null)
                {
                    SuperCompletelyFilled();
                }
		    }
		}
    }
}
