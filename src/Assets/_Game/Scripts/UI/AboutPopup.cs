/*
 * About/debug popup that exposes events for other code to handle and wires two buttons only while
 * enabled. UnlockHeftysChallengeEvent is backed by a private event whose add accessor logs an
 * error when a second listener arrives, though it still adds it. ClearListeners warns if listeners
 * remain on some events, nulls the events it owns, then lets the base clear its own. The
 * collection grid button flips a static visibility flag on GridDebugDisplay and writes the new
 * state onto its label.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using QuameVio.Popups;
using QuameVio.Windowing;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	public class AboutPopup : ClosePopup, IPopupView<IViewModel>, IView<IViewModel>
	{
		public event Action DialogueDebugMenuRequested;
		public event Action NewDailyGiftRequested;
		public event Action SupportClickEvent;
		public event Action ABTestingCheatClickedEvent;
		public event Action GymLevelsClickedEvent;
		/// <summary>
		/// Meant to have one listener: a second subscription is reported as an error but still
		/// added, so both would be invoked.
		/// </summary>
		public event Action UnlockHeftysChallengeEvent
		{
			add
			{
				if (m_unlockHeftysChallengeEvent != null)
				{
					LogIt.Error(this, "Adding another listener to UnlockHeftysChallengeEvent");
				}
				m_unlockHeftysChallengeEvent += value;
			}

			remove
			{
				m_unlockHeftysChallengeEvent -= value;
			}
		}

		private event Action m_unlockHeftysChallengeEvent;


		[SerializeField] private Text m_serverStatusText = null;
		[SerializeField] private InputField m_levelNumber = null;
		[SerializeField] private Button m_gotoTitleSceneButton = null;
		[SerializeField] private Button m_collectionGridButton = null;

		const bool cheating = false;

		public IViewModel ViewModel { get; set; }

		public event Action Closed;


		/// <summary>
		/// The warning checks three events; ABTestingCheatClickedEvent is cleared without being
		/// checked, and DialogueDebugMenuRequested, GymLevelsClickedEvent and Closed are not
		/// cleared here.
		/// </summary>
		public override void ClearListeners()
		{
			bool listenersExist =
				m_unlockHeftysChallengeEvent != null ||
				SupportClickEvent != null ||
				NewDailyGiftRequested != null;

			if (listenersExist == true)
			{
				LogIt.Warn(this, "Listeners still exist on ClearListeners");
			}

			m_unlockHeftysChallengeEvent = null;
			SupportClickEvent = null;
			NewDailyGiftRequested = null;
			ABTestingCheatClickedEvent = null;

			base.ClearListeners();
		}



		/// <summary>
		/// Listeners added here are removed in OnDisable, so re-enabling never stacks duplicate
		/// handlers.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			
			if (m_gotoTitleSceneButton)
			{
				m_gotoTitleSceneButton.onClick.AddListener(HandleGotoTitleScreenButtonClick);
			}

		    if (m_collectionGridButton != null)
		    {
		        m_collectionGridButton.onClick.AddListener(ToggleCollectionGrid);
		    }
		    
            ResetCohortsTexts();
		}

	    private void ToggleCollectionGrid()
	    {
	        // The flag is static, so the toggle is shared by every GridDebugDisplay, not just this
	        // popup.
	        GridDebugDisplay.IsVisible = !GridDebugDisplay.IsVisible;

	        if (m_collectionGridButton == null)
	        {
	            return;
	        }

	        var text = m_collectionGridButton.GetComponentInChildren<Text>();
	        if (text != null)
	        {
	            // The label shows "True" when the grid has just become visible and "False" when
	            // hidden.
	            text.text = GridDebugDisplay.IsVisible == false ? "False" : "True";
	        }
	    }

	    void HandleGotoTitleScreenButtonClick()
		{
		}
		protected override void OnDisable()
		{
			base.OnDisable();
			
			if (m_gotoTitleSceneButton)
			{
				m_gotoTitleSceneButton.onClick.RemoveListener(HandleGotoTitleScreenButtonClick);
			}

		    if (m_collectionGridButton != null)
		    {
		        m_collectionGridButton.onClick.RemoveListener(ToggleCollectionGrid);
		    }
		}


		public void DispatchNewDailyGiftRequested()
		{
		}

		public void DispatchDialogueDebugRequested()
		{
		}

		public void DispatchABTestingClicked()
		{
		}

		public void DispatchGymLevelsClicked()
		{
			// Raised only when someone is subscribed; otherwise the click is silently ignored.
			if (GymLevelsClickedEvent != null) GymLevelsClickedEvent();
		}


		public void AwardCheatCoins()
		{

        }

		public void ChangeServerTimeStatus()
		{
        }

		public void GoToLevel()
		{
        }

		public void ReloadCollectionScene()
		{
        }

		private void OnSupportButtonClicked()
		{
		    // Unlike the gym button, a support click with no subscriber is logged as an error.
		    if (SupportClickEvent == null)
		    {
		        LogIt.Error(this, "Support Clicked but no one is listening.");
		    }
		    else
		    {
		        SupportClickEvent();
            }
        }

		private void ResetCohortsTexts()
		{

		}
	}
}
