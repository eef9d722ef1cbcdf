/*
 * Displays one location tile in the collection's location grid, bound to an
 * ILocationItemViewModel. Any refresh starts a coroutine that first loads the thumbnail sprite
 * asynchronously from Resources. After that it sets the name id, button interactivity,
 * unlock-level text, the new-location badge and the art animator state. Clicks are forwarded to
 * the view model's GoToLocation unless the tile is the coming-soon placeholder.
 */
using System.Collections;
using QuameVio.Frameworks.Localization;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class LocationItemView : BaseView<ILocationItemViewModel>
	{
		[SerializeField]
		private Animator m_artAnimator;

		[SerializeField]
		private Image[] m_thumbnailImages;
		
		[SerializeField]
		private Button m_button;

		[SerializeField]
		private UITextLocalizer m_prettyNameLocalizer;

		[SerializeField]
		private GameObject m_badgeIcon;

		[SerializeField]
		private AudioClip m_unlockSfxClip;

		[SerializeField]
		private Text m_unlocksAtText;

		/// <summary>
		/// Adding here and removing in OnDisable keeps one click registration per enable cycle.
		/// </summary>
		private void OnEnable()
		{
			m_button.onClick.AddListener(HandleButtonClick);
		}

		private void OnDisable()
		{
			m_button.onClick.RemoveListener(HandleButtonClick);
		}

		private void HandleButtonClick()
		{
			if(!ViewModel.IsComingSoon)
			{
				ViewModel.GoToLocation();
			}
		}

		/// <summary>
		/// The thumbnail load is awaited first, so the other fields are applied only after the
		/// sprite is set or the load has given up with a logged error.
		/// </summary>
		private IEnumerator SetDisplayRoutine()
		{
			yield return SetThumbnailImagesRoutine();

			SetName();
			SetButtonInteractibility();
			SetUnlocksAtText();
		
			// The badge marks an unlocked location the player has not opened yet; SetArtAnimator
			// hides it again for the coming-soon tile.
			m_badgeIcon.SetActive(!ViewModel.IsLocationSeen && !ViewModel.LocationIsLocked);
			SetArtAnimator();
		}

		private void SetArtAnimator()
		{
			if(m_artAnimator == null || ViewModel == null)
			{
				LogIt.Error(this, "null m_artAnimator or ViewModel" );
				return;
			}

			m_artAnimator.SetInteger("State", 0);
			m_artAnimator.SetTrigger("Reset");
			// Final State values: 4 for the current location, 3 for an unlocked location whose
			// first reveal already happened, 2 for an unlocked location being revealed now, and 1
			// otherwise (locked); 5 for coming soon overrides the others.
			int finalState = 1;
			if(ViewModel.IsCurrentLocation)
			{
				finalState = 4;
			}
			else if(ViewModel.IsLocationSeenFirstTime && !ViewModel.LocationIsLocked)
			{
				finalState = 3;
			}
			else if(!ViewModel.IsLocationSeenFirstTime && !ViewModel.LocationIsLocked)
			{
				if(m_unlockSfxClip)
				{
					AudioManager.instance.PlaySoundEffect(m_unlockSfxClip);
				}
				finalState = 2;
				// This records the id in the save data's first-seen list, so the sound and state 2
				// happen once and later refreshes take the state 3 branch.
				ViewModel.IsLocationSeenFirstTime = true;
			}

			if(ViewModel.IsComingSoon)
			{
				finalState = 5;
				m_badgeIcon.SetActive(false);
			}

			m_artAnimator.SetInteger("State", finalState);
		}

		private void SetUnlocksAtText()
		{
			if(m_unlocksAtText == null || ViewModel == null)
			{
				LogIt.Error(this, "null m_unlocksAtText or ViewModel" );
				return;
			}

			// The text is filled even when unlocked but shown only while locked; for example,
			// required level 12 gives the localized "Level" word, a space, then 12.
			m_unlocksAtText.enabled = ViewModel.LocationIsLocked;
			var unlocksAtText = Localization.GetText("Level") + " " + ViewModel.UnlockLevelNumber;
			m_unlocksAtText.text = unlocksAtText;
		}

		private void SetButtonInteractibility()
		{
			if(m_button == null || ViewModel == null)
			{
				LogIt.Error(this, "null m_button or ViewModel" );
				return;
			}
			
			m_button.interactable = !ViewModel.LocationIsLocked;
		}

		private void SetName()
		{
			if(m_prettyNameLocalizer == null || ViewModel == null)
			{
				LogIt.Error(this, "null m_prettyNameLocalizer or ViewModel" );
				return;
			}
			
			m_prettyNameLocalizer.id = ViewModel.LocationNameLocalizationId;
		}

		private IEnumerator SetThumbnailImagesRoutine()
		{
			if(m_thumbnailImages == null || m_thumbnailImages.Length <= 0)
			{
				LogIt.Error(this, "missing m_thumbnailImages" );
				yield break;
			}

			if(ViewModel == null)
			{
				LogIt.Error(this, "null ViewModel" );
				yield break;
			}

			var thumbnailFilename = ViewModel.ThumbnailFilename;
			if(string.IsNullOrEmpty(thumbnailFilename))
			{
				LogIt.Error(this, "ThumbnailFilename not set" );
				yield break;
			}

			var resourcesPath = "CollectionBackgrounds_Thumbs/" + thumbnailFilename;
			if(string.IsNullOrEmpty(resourcesPath))
			{
				LogIt.Error(this, "missing resourcesPath" );
				yield break;
			}

			// The request is yielded so the coroutine resumes once loading finishes; asset is null
			// when nothing is found at the path.
			var resourceRequest = Resources.LoadAsync<Sprite>(resourcesPath);
			yield return resourceRequest;

			if(resourceRequest.asset == null)
			{
				LogIt.Error(this, "null asset when attempting to load " + resourcesPath );
				yield break;
			}

			var updatedThumbnail = resourceRequest.asset as Sprite;
			if(updatedThumbnail == null)
			{
				LogIt.Error(this, "null thumbnail");
				yield break;
			}
			
			LogIt.Garth(this, "Setting thumbnail " + updatedThumbnail.name + " from resourcesPath " + resourcesPath );
			// Every image in the array receives the same sprite.
			for(var i = 0; i < m_thumbnailImages.Length; i++)
			{
				m_thumbnailImages[i].sprite = updatedThumbnail;
			}
		}

		protected override void RefreshView()
		{
			// Each refresh starts its own coroutine, so two quick refreshes run two display
			// passes.
			StartCoroutine(SetDisplayRoutine());
		}

		protected override void RefreshProperty(string key)
		{
			// Any single property change redraws the whole tile.
			RefreshView();
		}
	}
}
