/*
 * Keeps three booster buttons in line with the player's inventory and unlock progress, and passes
 * their taps on as events. The button objects hold the toggle state and quantities; the public
 * properties only read and write them. UpdateInventoryCount needs playerData set before it can do
 * anything. RememberToggles takes a snapshot of which boosters are on, and
 * ConsumeRememberedToggles later turns those back on. Click handlers are attached in OnEnable and
 * detached in OnDisable.
 */
using System;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	public class LevelInfoBoosterHud : MonoBehaviour
	{
		[SerializeField]
		private BoosterDatabase m_boosterDatabase;

		public event Action StarShowerToggleRequested;

		/// <summary>
		/// Refreshes each button's quantity, lock flag and unlock requirement, then its free
		/// banner. Does nothing when playerData is null.
		/// </summary>
		internal void UpdateInventoryCount()
		{
			if (playerData == null)
			{
				return;
			}

			moreBubblesInvCount = playerData.boosterInventory.GetQuantity ( BoosterType.MoreBubbles );
			superFillInvCount = playerData.boosterInventory.GetQuantity( BoosterType.SuperFill );
			starShowerInvCount = playerData.boosterInventory.GetQuantity( BoosterType.StarShower );

			// The index is zero-based, so the level passed on is one higher. For example, an index
			// of 4 checks locks against level 5.
			var highestLevel = playerData.highestLevelCompletedIndex + 1;
			// On a mini-map level, 9999 is passed to the lock checks in place of the player's real
			// progress.
			if ( BaseGameInitializer.GetLevelConfiguration<bool>( "isMiniMapLevel" ) )
			{
				highestLevel = 9999;
			}
			
			var moreBubblesIsLocked = m_boosterDatabase.BoosterIsLocked( BoosterType.MoreBubbles, highestLevel );
			m_moreBubblesButton.isLocked = moreBubblesIsLocked;
			m_moreBubblesButton.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete( BoosterType.MoreBubbles );
			
			var superFillIsLocked = m_boosterDatabase.BoosterIsLocked( BoosterType.SuperFill, highestLevel );
			m_superFillButton.isLocked = superFillIsLocked;
			m_superFillButton.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete( BoosterType.SuperFill );

			var starShowerIsLocked = m_boosterDatabase.BoosterIsLocked( BoosterType.StarShower, highestLevel );
			m_starShowerButton.isLocked = starShowerIsLocked;
			m_starShowerButton.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete( BoosterType.StarShower );

			// A free banner shows on a button only when that booster's count is zero. This happens
			// only if the next level number is neither 20 nor 39 and a video ad is ready for the
			// pre-level booster spot. Otherwise all three banners are hidden. These counts come
			// from SaveService.playerData, not from the playerData property.
			if (playerData.highestLevelCompletedIndex + 1 != 20 && playerData.highestLevelCompletedIndex + 1 != 39 && Sony.Advertising.IsVideoReadyAndAvailable(Sony.AdLocation.PRELEVELBOOSTER ) )
			{
				m_starShowerButton.ToggleFreeBanner(SaveService.playerData.boosterInventory.GetQuantity(BoosterType.StarShower) == 0);

				m_superFillButton.ToggleFreeBanner(SaveService.playerData.boosterInventory.GetQuantity(BoosterType.SuperFill) == 0);

				m_moreBubblesButton.ToggleFreeBanner(SaveService.playerData.boosterInventory.GetQuantity(BoosterType.MoreBubbles) == 0);
			}
			else
			{
				m_starShowerButton.ToggleFreeBanner(false);

				m_superFillButton.ToggleFreeBanner(false);

				m_moreBubblesButton.ToggleFreeBanner(false);
			}
		}

		/// <summary>
		/// These properties store nothing themselves, so setting one changes the button's state
		/// directly.
		/// </summary>
		public bool superFillIsOn
		{
			get
			{
				return m_superFillButton.isBoosterActive;
			}
			set
			{
				m_superFillButton.isBoosterActive = value;
			}
		}

		public bool starShowerIsOn
		{
			get
			{
				return m_starShowerButton.isBoosterActive;
			}
			set
			{
				m_starShowerButton.isBoosterActive = value;
			}
		}

		public bool moreBubblesIsOn
		{
			get
			{
				return m_moreBubblesButton.isBoosterActive;
			}
			set
			{
				m_moreBubblesButton.isBoosterActive = value;
			}
		}

		public int starShowerInvCount
		{
			get
			{
				return m_starShowerButton.quantity;
			}
			set
			{
				m_starShowerButton.quantity = value;
			}
		}

		public int superFillInvCount
		{
			get
			{
				return m_superFillButton.quantity;
			}
			set
			{
				m_superFillButton.quantity = value;
			}
		}

		public int moreBubblesInvCount
		{
			get
			{
				return m_moreBubblesButton.quantity;
			}
			set
			{
				m_moreBubblesButton.quantity = value;
			}
		}

		public event Action SuperFillToggleRequested;

		public event Action MoreBubblesRequested;

		[SerializeField]
		private BoosterButton m_starShowerButton;

		[SerializeField]
		private BoosterButton m_superFillButton;

		[SerializeField]
		private BoosterButton m_moreBubblesButton;

		public LannodexPlayerData playerData { get; set; }

		public void EnforceActiveStarShower()
		{
			m_starShowerButton.EnforceActive();
		}

		public void EnforceActiveSuperFill()
		{
			m_superFillButton.EnforceActive();
		}

		public void EnforceActiveMoreBubbles()
		{
			m_moreBubblesButton.EnforceActive();
		}

		/// <summary>
		/// Each subscription here is paired with a removal in OnDisable, so repeated enable cycles
		/// do not attach a handler twice.
		/// </summary>
		private void OnEnable()
		{
			m_starShowerButton.Clicked += HandleStarShowerTapped;
			m_superFillButton.Clicked += HandleSuperFillTapped;
			m_moreBubblesButton.Clicked += HandleMoreBubblesTapped;
		}

		private void OnDisable()
		{
			m_starShowerButton.Clicked -= HandleStarShowerTapped;
			m_superFillButton.Clicked -= HandleSuperFillTapped;
			m_moreBubblesButton.Clicked -= HandleMoreBubblesTapped;
		}

		/// <summary>
		/// Snapshot flags written by RememberToggles and cleared by ConsumeRememberedToggles.
		/// </summary>
		private bool m_rememberSuperFill;

		private bool m_rememberStarShower;

		private bool m_rememberMoreBubbles;

		public void RememberToggles()
		{
			m_rememberStarShower = starShowerIsOn;
			m_rememberMoreBubbles = moreBubblesIsOn;
			m_rememberSuperFill = superFillIsOn;
		}

		/// <summary>
		/// Only turns on boosters that were remembered as on; it never switches any off. Each flag
		/// is cleared once used, so a second call without a new snapshot changes nothing.
		/// </summary>
		public void ConsumeRememberedToggles()
		{
			if (m_rememberStarShower)
			{
				m_rememberStarShower = false;
				starShowerIsOn = true;
			}
			if (m_rememberMoreBubbles)
			{
				m_rememberMoreBubbles = false;
				moreBubblesIsOn = true;
			}
			if (m_rememberSuperFill)
			{
				m_rememberSuperFill = false;
				superFillIsOn = true;
			}
		}

		/// <summary>
		/// The tap is ignored while the star shower pre-game input is locked. Otherwise the event
		/// fires only if it has subscribers. The other two handlers follow the same pattern with
		/// their own lock keys.
		/// </summary>
		private void HandleStarShowerTapped()
		{
			if (InputLocker.IsLocked(InputLocker.Inputs.STARSHOWERPREGAME))
				return;

			if (StarShowerToggleRequested != null)
			{
				StarShowerToggleRequested();
			}
		}

		private void HandleSuperFillTapped()
		{
			if (InputLocker.IsLocked(InputLocker.Inputs.SUPERFILLPREGAME))
				return;

			if (SuperFillToggleRequested != null)
			{
				SuperFillToggleRequested();
			}
		}

		private void HandleMoreBubblesTapped()
		{
			if (InputLocker.IsLocked(InputLocker.Inputs.MOREBUBBLESPREGAME))
				return;

			if ( MoreBubblesRequested != null )
			{
				MoreBubblesRequested();
			}
		}

		/// <summary>
		/// Reads the singleton instance every time it is accessed.
		/// </summary>
		public LannodexSaveService SaveService => LannodexSaveService.Instance;
	}
}
