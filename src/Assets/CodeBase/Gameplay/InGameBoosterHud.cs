/*
 * Connects the four in-game booster buttons to events that gameplay code subscribes to, and keeps
 * each button's state in step with the saved booster inventory. OnEnable and OnDisable pair their
 * subscriptions so re-enabling never adds duplicate handlers. A click is dropped while its input
 * lock is held; otherwise it raises the matching event. Update copies inventory quantities every
 * frame, and a repeating check every half second shows a free-booster banner on a button when a
 * video ad is ready and that booster is used up. Setup recomputes lock state from the player's
 * progress and should run before each level.
 */
using System;
using QuameVio.BubbleShooter;

using UnityEngine;

namespace QuameVio.Lannodex
{
	public class InGameBoosterHud : MonoBehaviour
	{
		public event Action RainbowBubbleRequested;
		public event Action VerticalZapRequested;
		public event Action HorizontalZapRequested;
		public event Action ColorClearRequested;

		[SerializeField]
		private BoosterButton m_rainbowBubbleButton;

		[SerializeField]
		private BoosterButton m_verticalZapButton;

		[SerializeField]
		private BoosterButton m_horizontalZapButton;

		[SerializeField]
		private BoosterButton m_colorClearButton;

		[SerializeField]
		private BoosterDatabase m_boosterDatabase;

		/// <summary>
		/// Read on every access, so it reflects whichever save service instance is current.
		/// </summary>
		public LannodexSaveService SaveService
		{
			get
			{
				return LannodexSaveService.Instance;
			}
		}

		private void Start()
		{
			// Invoked by method name, so renaming CheckForFreeBoosterBanners silently stops the
			// check. It first runs after 1 second and then every 0.5 seconds for the component's
			// lifetime.
			InvokeRepeating("CheckForFreeBoosterBanners", 1.0f, 0.5f);
		}

		private void CheckForFreeBoosterBanners()
		{
			// A banner appears only when an ad is ready, the player holds zero of that booster,
			// and in-game banners are enabled. If no ad is ready, every banner is cleared.
			if (Sony.Advertising.IsVideoReadyAndAvailable(Sony.AdLocation.INGAMEBOOSTER))
			{
				//We don't want freebies banner to show for free boosters

				if (m_verticalZapButton != null)
				{
					m_verticalZapButton.ToggleFreeBanner(SaveService.playerData.boosterInventory.GetQuantity(BoosterType.VerticalZap) == 0 && Sony.Advertising.UseInGameBanners);
				}
				if (m_horizontalZapButton != null)
				{
					m_horizontalZapButton.ToggleFreeBanner(SaveService.playerData.boosterInventory.GetQuantity(BoosterType.HorizontalZap) == 0 && Sony.Advertising.UseInGameBanners);
				}
				if (m_rainbowBubbleButton != null)
				{
					m_rainbowBubbleButton.ToggleFreeBanner(SaveService.playerData.boosterInventory.GetQuantity(BoosterType.RainbowBubble) == 0 && Sony.Advertising.UseInGameBanners);
				}
				if (m_colorClearButton != null)
				{
					var showBannerForColorClear = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.ColorClear) == 0 && Sony.Advertising.UseInGameBanners;
					m_colorClearButton.ToggleFreeBanner(showBannerForColorClear);
				}
			}
			else
			{
				if (m_verticalZapButton != null)
				{
					m_verticalZapButton.ToggleFreeBanner(false);
				}
				if (m_horizontalZapButton != null)
				{
					m_horizontalZapButton.ToggleFreeBanner(false);
				}
				if (m_rainbowBubbleButton != null)
				{
					m_rainbowBubbleButton.ToggleFreeBanner(false);
				}
				if (m_colorClearButton != null)
				{
					m_colorClearButton.ToggleFreeBanner(false);
				}
			}
		}

		private void OnEnable()
		{
			if (m_rainbowBubbleButton == null)
			{
				LogIt.Error("InGameBoosterHud", "null m_rainbowBubbleButton");
			}
			else
			{
				// A missing button is logged and skipped; the other buttons are still wired.
				m_rainbowBubbleButton.Clicked += RequestRainbowBubble;
			}

			if (m_verticalZapButton == null)
			{
				LogIt.Error(this, "null m_verticalZapButton");
			}
			else
			{
				m_verticalZapButton.Clicked += RequestVerticalZap;
			}

			if (m_horizontalZapButton == null)
			{
				LogIt.Error("InGameBoosterHud", "null m_horizontalZapButton");
			}
			else
			{
				m_horizontalZapButton.Clicked += RequestHorizontalZap;
			}

			if (m_colorClearButton == null)
			{
				LogIt.Error(this, "null m_colorClearButton");
			}
			else
			{
				m_colorClearButton.Clicked += RequestColorClear;
			}
		}

		private void OnDisable()
		{
			if (m_rainbowBubbleButton != null)
			{
				// Removes exactly the handlers OnEnable added, so a disable and enable cycle
				// leaves one handler per button.
				m_rainbowBubbleButton.Clicked -= RequestRainbowBubble;
			}

			if (m_verticalZapButton != null)
			{
				m_verticalZapButton.Clicked -= RequestVerticalZap;
			}

			if (m_horizontalZapButton != null)
			{
				m_horizontalZapButton.Clicked -= RequestHorizontalZap;
			}

			if (m_colorClearButton != null)
			{
				m_colorClearButton.Clicked -= RequestColorClear;
			}
		}

		private void RequestRainbowBubble()
		{
			// A locked input makes the click a silent no-op, with no log and no event.
			if (InputLocker.IsLocked(InputLocker.Inputs.RAINBOWINGAME))
			{
				return;
			}

			// A click with no subscriber is logged rather than thrown.
			if (RainbowBubbleRequested == null)
			{
				LogIt.Error("InGameBoosterHud", "No one is listening to RainbowBubbleRequested");
			}
			else
			{
				RainbowBubbleRequested();
			}
		}

		private void RequestVerticalZap()
		{
			if (InputLocker.IsLocked(InputLocker.Inputs.VERTICALZAPINGAME))
			{
				return;
			}

			if (VerticalZapRequested == null)
			{
				LogIt.Error(this, "No one is listening to VerticalZapRequested");
			}
			else
			{
				VerticalZapRequested();
			}
		}

		private void RequestHorizontalZap()
		{
			if (InputLocker.IsLocked(InputLocker.Inputs.HORIZONTALZAPINGAME))
			{
				return;
			}

			if (HorizontalZapRequested == null)
			{
				LogIt.Error("InGameBoosterHud", "No one is listening to HorizontalZapRequested");
			}
			else
			{
				HorizontalZapRequested();
			}
		}

		private void RequestColorClear()
		{
			if (InputLocker.IsLocked(InputLocker.Inputs.COLORCLEARINGAME))
			{
				return;
			}

			if (ColorClearRequested == null)
			{
				LogIt.Error(this, "No one is listening to ColorClearRequested");
			}
			else
			{
				ColorClearRequested();
			}
		}

		public void Finish()
		{
			LogIt.Warn("InGameBoosterHud.Finish() does nothing!");
		}

		public void Begin()
		{
			LogIt.Warn("InGameBoosterHud.Begin() does nothing!");
		}

		private void Update()
		{
			// Quantities are polled every frame instead of pushed, so inventory changes made
			// anywhere show up on the next frame.
			if (SaveService != null)
			{
				if (m_rainbowBubbleButton != null)
				{
					m_rainbowBubbleButton.quantity = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.RainbowBubble);
				}

				if (m_verticalZapButton != null)
				{
					m_verticalZapButton.quantity = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.VerticalZap);
				}

				if (m_horizontalZapButton != null)
				{
					m_horizontalZapButton.quantity = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.HorizontalZap);
				}

				if (m_colorClearButton != null)
				{
					m_colorClearButton.quantity = SaveService.playerData.boosterInventory.GetQuantity(BoosterType.ColorClear);
				}
			}
		}

		public void Setup()
		{
			// Locking is checked against the level the player would play next. A highest completed
			// index of 4 asks about level 5.
			int level = SaveService.playerData.highestLevelCompletedIndex + 1;

			if (m_rainbowBubbleButton != null)
			{
				// Each button starts the level with its booster not active.
				m_rainbowBubbleButton.isBoosterActive = false;
				bool rainbowBubbleLocked = m_boosterDatabase.BoosterIsLocked(BoosterType.RainbowBubble, level);
				m_rainbowBubbleButton.isLocked = rainbowBubbleLocked;
				m_rainbowBubbleButton.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.RainbowBubble);
			}

			if (m_verticalZapButton != null)
			{
				m_verticalZapButton.isBoosterActive = false;
				bool verticalZapButtonLocked = m_boosterDatabase.BoosterIsLocked(BoosterType.VerticalZap, level);
				m_verticalZapButton.isLocked = verticalZapButtonLocked;
				m_verticalZapButton.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.VerticalZap);
			}

			if (m_horizontalZapButton != null)
			{
				m_horizontalZapButton.isBoosterActive = false;
				bool horizontalZapButtonLocked = m_boosterDatabase.BoosterIsLocked(BoosterType.HorizontalZap, level);
				m_horizontalZapButton.isLocked = horizontalZapButtonLocked;
				m_horizontalZapButton.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.HorizontalZap);
			}

			if (m_colorClearButton != null)
			{
				m_colorClearButton.isBoosterActive = false;
				bool colorClearButtonLocked = m_boosterDatabase.BoosterIsLocked(BoosterType.ColorClear, level);
				m_colorClearButton.isLocked = colorClearButtonLocked;
				m_colorClearButton.requiredLevelToBeatToUnlock = m_boosterDatabase.GetRequiredLevelToComplete(BoosterType.ColorClear);
			}
		}
	}
}
