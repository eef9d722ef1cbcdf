using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using QuameVio.Popups;
using UnityEngine;
using Debug = LogIt;

namespace QuameVio.BubbleShooter
{
	public class PopupManager : MonoBehaviour
	{
	    /// <summary>
	    /// Only one pending removal is held. A second Close with removeFromStack while this is set
	    /// is not recorded, so that popup stays on the stack when its outro ends.
	    /// </summary>
	    private IPopup ClosingPopupToRemoveFromStackOnOuttroEnded;
	    public event Action<IPopup> PopupIntroEndEvent;
		public event Action<IPopup> PopupOutroEndEvent; // We are done with this popup, my friend. Now you can remove it from the queue if you like.
		public event Action<IPopup> PopupIntroStartEvent;
		public event Action<IPopup> PopupOutroStartEvent;

		/// <summary>
		///  Listen to PopupIntroEndEvent instead.
		///  Be careful listening to this. More animations going on will require
		///  you to check isTransitioningIn or isTransitioningOut on this class.
		/// </summary>
		public bool isTransitioningIn { get; private set; }

		/// <summary>
		///  Listen to PopupOutroEndEvent instead.
		///  Be careful listening to this. More animations going on will require
		///  you to check isTransitioningIn or isTransitioningOut on this class.
		/// </summary>
		public bool isTransitioningOut { get; private set; }

		public bool isTransitioning
		{
			get { return isTransitioningIn || isTransitioningOut; }
		}

		private List<IPopup> m_popupStack;
		/// <summary>
		/// Created on first use, so calls that arrive before Awake still find a list.
		/// </summary>
		private List<IPopup> popupStack
		{
			get
			{
				if (m_popupStack == null)
				{
					m_popupStack = new List<IPopup>();
				}
				return m_popupStack;
			}
		}

	    /// <summary>
	    /// Starts at -1 so the first OpenPopupAndClosePrevious call is never dropped.
	    /// </summary>
	    private int frameLastPopupOpened = -1;

		/// <summary>
		/// The last element is the top of the stack. Null when the stack is empty.
		/// </summary>
		public IPopup activePopup
		{
			get
			{
				if (popupStack.Count > 0)
				{
					return popupStack[popupStack.Count - 1];
				}
				return null;
			}
		}

		private void Awake()
		{
			isTransitioningIn = false;
			isTransitioningOut = false;
		}

        public void OpenAndGoToFrontOfQueue(IPopup popup) {
            Debug.Log(Time.frameCount + " PopupManager is queueing and opening " + popup);
            // Listeners are attached once per popup. A duplicate is still added to the stack, and
            // it then appears twice.
            if (!popupStack.Contains(popup)) {
                popup.IntroEndEvent += OnPopupIntroEnded;
                popup.OutroEndEvent += OnPopupOutroEnded;
                popup.IntroStartEvent += OnPopupIntroStarted;
                popup.OutroStartEvent += OnPopupOutroStarted;
            } else {
                Debug.Error("PopupManager", "Why are we double adding " + popup + " to the stack?");
            }
            popupStack.Add(popup);

            // If this is the only popup on the stack open it immediately.
            // Otherwise close the previous one
            if (popupStack.Count == 1) {
                Open(popup);
            } else {
                // Previous popup is now the second to last in the stack, so if we remove this popup from the stack
                // this will now be the top popup and will get opened... i think
                Close(popupStack[popupStack.Count - 2], removeFromStack: false);
            }
        }

        public void OpenPopupAndClosePrevious(IPopup popup)
        {
            Debug.Log(Time.frameCount + " PopupManager is opening " + popup);
            // If we are closing multiple popups this frame, then no more new popups should be made this frame
            // We are trying to fix the issue where you can tap on multiple buttons in quick succession
            // that will open multiple popups and mess up the popups stack
            if (Time.frameCount <= frameLastPopupOpened) {
                return;
            }
            frameLastPopupOpened = Time.frameCount;

            // Add these listeners if we haven't seen this popup before
            if (!popupStack.Contains(popup))
            {
                popup.IntroEndEvent += OnPopupIntroEnded;
                popup.OutroEndEvent += OnPopupOutroEnded;
                popup.IntroStartEvent += OnPopupIntroStarted;
                popup.OutroStartEvent += OnPopupOutroStarted;
            }
            else
            {
                Debug.Error("PopupManager", "Why are we double adding " + popup + " to the stack?");
            }

            popupStack.Add(popup);

            // If this is the only popup on the stack open it immediately.
            // Otherwise close the previous one
            if (popupStack.Count == 1) {
                Open(popup);
            }
            else {
                // The previous popup is removed from the stack when its outro ends. The new top is
                // opened after that.
                Close(popupStack[popupStack.Count - 2]);
            }
        }

	    /// <summary>
	    ///  Wait in queue till all other transitions are done to play. Do not immediately close anything currently open.
	    /// </summary>
	    public void QueuePopup(IPopup popup) {
	        if (!popupStack.Contains(popup)) {
	            popup.IntroEndEvent += OnPopupIntroEnded;
	            popup.OutroEndEvent += OnPopupOutroEnded;
	            popup.IntroStartEvent += OnPopupIntroStarted;
	            popup.OutroStartEvent += OnPopupOutroStarted;
	        }

	        popupStack.Add(popup);

	        // With other popups already stacked, this one is opened only by a later
	        // OnPopupOutroEnded once it is the top.
	        if (popupStack.Count == 1) {
	            Open(popup);
	        }
	    }

		public void ClosePopup(IPopup popup)
		{
            Debug.Log(Time.frameCount + " PopupManager is closing " + popup);
			if (popup == null)
			{
				Debug.Error("PopupManager","Cannot close a null popup");
				return;
			}

		    int? indexInQueue = null;
			// Searching from the top means the most recent occurrence is found first. Only whether
			// the popup is present matters here.
			for (int i = popupStack.Count - 1; i >= 0; --i)
			{
				if (popupStack[i] == popup)
                {
                    indexInQueue = i;
                    // We don't want to remove the popup from the stack here because the close animation takes too long in the mean time this popup will be gone and we will try to re-close it a 2nd time
                    break;
				}
			}

		    if (indexInQueue == null) {
		        Debug.Error("PopupManager","Can't find popup type " + popup.GetType() + " in stack.");
                return;
		    }

			Close(popup);
		}

		public void Reset()
		{
			isTransitioningIn = false;
			isTransitioningOut = false;

			popupStack.Clear();
		}

		///////////////////////////////////////////////////////////////////////////
		// Event handlers

		private void OnPopupIntroStarted(IPopup popup) {
            if (PopupIntroStartEvent != null) {
                PopupIntroStartEvent(popup);
            }
		}

		private void OnPopupIntroEnded(IPopup popup)
		{
			isTransitioningIn = false;
			if (PopupIntroEndEvent != null)
			{
				PopupIntroEndEvent(popup);
			}

			// A popup queued or stacked on top during this intro makes this one close as soon as
			// its intro ends. That close also removes it from the stack.
			if (popupStack.Count > 0 && popupStack[popupStack.Count - 1] != popup) {
				Close(popup);
			}
		}

		private void OnPopupOutroStarted(IPopup popup) {
            if (PopupOutroStartEvent != null) {
                PopupOutroStartEvent(popup);
            }
		}

	    private void OnPopupOutroEnded(IPopup popup) {
            Debug.Log(this, "OnPopupOutroEnded("+popup+")");
	        
            isTransitioningOut = false;

	        if (popup == ClosingPopupToRemoveFromStackOnOuttroEnded) {
                // List.Remove drops only the first occurrence of a popup that was added twice.
                bool removed = popupStack.Remove(popup);
                if (!removed)
                {
                    Debug.Error("PopupManager", "Close(" + popup + ") could not find " + popup + " in the popupStack.");
                }

                ClosingPopupToRemoveFromStackOnOuttroEnded = null;
	        } else {
                Debug.Warn(this, "Unexpected outtro ended without us saving that we wanted to remove popup from queue. popup: " + popup);
	        }

	        // If we aren't in this popup stack then we can remove these listeners
		    // We will add and remove all the time though as some popups come and go multiple times.
		    // We are only adding and removung listeners when we need to be listening for the events
            if (!popupStack.Contains(popup))
            {
                popup.IntroEndEvent -= OnPopupIntroEnded;
                popup.OutroEndEvent -= OnPopupOutroEnded;
                popup.IntroStartEvent -= OnPopupIntroStarted;
                popup.OutroStartEvent -= OnPopupOutroStarted;
            }

		    if ( PopupOutroEndEvent != null )
		    {
		        PopupOutroEndEvent(popup);
		    }

            if (popupStack.Count > 0)
		    {
                // Open the popup that is now on top of the stack.
                Debug.Log("Attempting to open " + popupStack[popupStack.Count - 1] + " as it is the top popup on the stack.");
                // The stack is already updated at this point, so this opens the popup that is now
                // on top.
                Open(popupStack[popupStack.Count - 1]);
		    }

            popup.gameObjectActive = false;
		}

		///////////////////////////////////////////////////////////////////////////
		// Methods

		private void Open(IPopup popup)
		{
			// The object is activated even when the open is refused below.
			popup.gameObjectActive = true;

		    if (isTransitioningIn || isTransitioningOut) {
                Debug.Error(this, "Why are we trying to open popup " + popup + " already in transition? This can lead to weird things like when we try to open a popup the same time it is in the process of closing.");
		        return;
		    }

			isTransitioningIn = true;
			popup.isOn = true;
		}

		private void Close(IPopup popup, bool removeFromStack=true)
		{
		    if (removeFromStack) {
			    if (ClosingPopupToRemoveFromStackOnOuttroEnded == null) {
                    Debug.Log(this, "Setting ClosingPopupToRemoveFromStackOnOuttroEnded to " + popup);
			        ClosingPopupToRemoveFromStackOnOuttroEnded = popup;
		    }   else {
                Debug.Warn(this, "Why are we closing a popup when we are already waiting for one to close?");
		    }
		}
			// The flag is set before isOn. If the setter ends the outro synchronously, the handler
			// can still clear it.
			isTransitioningOut = true;
			popup.isOn = false;
		}

	}
}
