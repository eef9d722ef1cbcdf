/*
 * Plays the cinematics stored in a CinematicDatabase one after another. Each cinematic's dialogue
 * lines are shown one at a time, and a key press moves to the next line; a cinematic can also be
 * skipped or the previous one replayed. InitPopup sets the starting index, and OnIntroStart plays
 * the first cinematic. Each finish calls RunNextCinematic, which plays the entry at currentIndex
 * and advances it, or raises DoneEvent once past the last entry. The coroutine shows lines through
 * DisplayDialogueIndex, which writes localized text and a name on the speaking side and loads that
 * NPC's graphic under the side's portrait. runningCinematicCoroutine and m_cinematicData together
 * mark a cinematic as running, and both are cleared on finish, step-back and disable.
 */
using System;
using System.Collections;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Audio;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	public class CinematicDebugPopup : AnimatorPopup
	{
		#region Properties
		/// <summary>
		/// A single listener is expected; adding a second one logs an error but still subscribes
		/// it, so both run when the event is raised.
		/// </summary>
		public event Action DoneEvent
		{
			add
			{
				if (m_doneEvent != null)
				{
					LogIt.Error(new object[]
					{
						this,
						"Adding another DoneEvent listener"
					});
				}
				m_doneEvent += value;
			}
			remove
			{
				m_doneEvent -= value;
			}
		}

		#endregion

		#region Fields
		private event Action m_doneEvent;

		[SerializeField]
		private Text m_leftDialogueText;
		[SerializeField]
		private Text m_rightDialogueText;
		[SerializeField]
		private Text m_leftCharacterNameText;
		[SerializeField]
		private Text m_rightCharacterNameText;
		[SerializeField]
		private Animator cinemaAnimator;
		[SerializeField]
		private string leftRightPropertyName = "Left";
		[SerializeField]
		private Image leftPortrait;
		[SerializeField]
		private Image rightPortrait;
		[SerializeField]
		private AudioClip m_dialogueAdvanceSfx;
		[SerializeField]
		private CinematicDatabase m_cinematicDb;
		[SerializeField]
		private Text m_dialogueIdText;
		[SerializeField]
		private MivilinDatabase m_mivilinDb;

		/// <summary>
		/// Non-null while CinematicRoutine runs; together with m_cinematicData it makes
		/// RunCinematic refuse a second cinematic.
		/// </summary>
		private Coroutine runningCinematicCoroutine;

		/// <summary>
		/// One loader per side, created in OnEnable, so the left and right graphics are requested
		/// independently.
		/// </summary>
		private CollectionNpcGraphicLoader m_npcGraphicLoaderLeft;
		private CollectionNpcGraphicLoader m_npcGraphicLoaderRight;
		/// <summary>
		/// The NPC id last requested for each side, compared in UpdatePortraitImage to decide
		/// whether the current graphic can be kept.
		/// </summary>
		private string m_leftNpcLoadedId = String.Empty;
		private string m_rightNpcLoadedId = String.Empty;
		private CollectNpcGraphicController m_leftGraphicController;
		private CollectNpcGraphicController m_rightGraphicController;

		/// <summary>
		/// currentIndex is the database index of the next cinematic to play, so while one runs it
		/// is one past the running entry; lastIndex is the database length.
		/// </summary>
		private int currentIndex;
		private int lastIndex;

		private CinematicData m_cinematicData;
		private int m_dialogueIndex;
		#endregion

		#region Methods
		/// <summary>
		/// Warns if a DoneEvent listener is still attached, then drops all listeners.
		/// </summary>
		public override void ClearListeners()
		{
			if (m_doneEvent != null)
			{
				LogIt.Warn(new object[]
				{
					this,
					"Still had listeners on ClearListeners"
				});
			}
			m_doneEvent = null;
			base.ClearListeners();
		}

		/// <summary>
		/// Must run before the intro starts, because OnIntroStart plays from currentIndex; a value
		/// at or past the database length makes the first call raise DoneEvent at once.
		/// </summary>
		public void InitPopup(int _currentIndex)
		{
			currentIndex = _currentIndex;
			lastIndex = m_cinematicDb.cinematicData.Length;
		}

		protected override void OnIntroStart()
		{
			base.OnIntroStart();

			RunNextCinematic();
		}

		/// <summary>
		/// For example, with 3 entries and currentIndex 2, this plays entry 2 and sets currentIndex
		/// to 3; the next call raises DoneEvent.
		/// </summary>
		public void RunNextCinematic()
		{
			if (currentIndex < lastIndex)
			{
				RunCinematic(m_cinematicDb.cinematicData[currentIndex]);
				currentIndex++;
			}
			else
			{
				DispatchDoneEvent();
			}
		}

		/// <summary>
		/// A null cinematic ends the whole sequence through DoneEvent rather than skipping to the
		/// next entry.
		/// </summary>
		public void RunCinematic(CinematicData cinemaData)
		{
			if (cinemaData == null)
			{
				LogIt.Error(new object[]
                {
                    "CinematicPopup",
                    "Cannot display a null cinemaData"
                });
				DispatchDoneEvent();
				return;
			}
			if (runningCinematicCoroutine != null || m_cinematicData != null)
			{
				LogIt.Error(new object[]
				{
					this,
					"Cannot run a cinematic when one is already running"
				});
				return;
			}
			m_cinematicData = cinemaData;

			m_dialogueIdText.text = m_cinematicData.cinematicId;
			// The coroutine is started only while the popup is active in the hierarchy; otherwise
			// the data is only stored.
			if (gameObject.activeInHierarchy)
			{
				this.runningCinematicCoroutine = StartCoroutine(CinematicRoutine(cinemaData));
			}
		}

		private void OnEnable()
		{
			if (m_npcGraphicLoaderLeft == null)
			{
				m_npcGraphicLoaderLeft = new CollectionNpcGraphicLoader(this);
			}

			if (m_npcGraphicLoaderRight == null)
			{
				m_npcGraphicLoaderRight = new CollectionNpcGraphicLoader(this);
			}
		}

		/// <summary>
		/// Clears the running markers so a new cinematic can start after re-enabling, and destroys
		/// any loaded NPC graphics.
		/// </summary>
		private void OnDisable()
		{
			this.runningCinematicCoroutine = null;
			m_cinematicData = null;

			if (m_leftGraphicController != null)
			{
				Destroy(m_leftGraphicController.gameObject);
			}

			if (m_rightGraphicController != null)
			{
				Destroy(m_rightGraphicController.gameObject);
			}
		}

		private IEnumerator CinematicRoutine(CinematicData cinemaData)
		{
			Debug.Log("Starting CinematicRoutine.");

			m_dialogueIndex = 0;

			// Wait for cinematic view to become active (in case it is closing)
			while (gameObject.activeInHierarchy == false)
			{
				yield return null;
			}

			while (m_dialogueIndex < cinemaData.dialogueLines.Length)
			{
				Debug.Log("Displaying cinematic dialogue line " + cinemaData.cinematicId + "_" + m_dialogueIndex);
				// Takes the current index and advances the counter first, so on the first pass
				// dialogueIndex is 0 and m_dialogueIndex becomes 1.
				int dialogueIndex = m_dialogueIndex++;
				DisplayDialogueIndex(dialogueIndex);

				// Wait before we begin listening for user input
				yield return null;

				// Input.anyKeyDown is true only in the frame a key goes down, and the one-frame
				// yield above means a press counts only in a frame after the line was shown.
				while (!Input.anyKeyDown)
				{
					yield return null;
				}
				continue;
			}

			// Reached after the last line's key press, which chains on to the next cinematic.
			FinishCinematicRoutine();
		}

		/// <summary>
		/// Does nothing when no cinematic is running; otherwise it ends the current one and moves
		/// on to the next entry.
		/// </summary>
		public void SkipCinematicRoutine()
		{
			if (this.runningCinematicCoroutine != null)
			{
				StopCoroutine(this.runningCinematicCoroutine);
				FinishCinematicRoutine();
			}
		}

		/// <summary>
		/// Runs even when nothing is playing; the NPC graphics are not destroyed here and are
		/// replaced by UpdatePortraitImage when the speaker changes.
		/// </summary>
		public void RunPrevCinematicRoutine()
		{
			if (this.runningCinematicCoroutine != null)
			{
				StopCoroutine(this.runningCinematicCoroutine);
				this.runningCinematicCoroutine = null;
				m_cinematicData = null;
			}

			// Subtracts 2 because currentIndex already points one past the running entry; for
			// example, while entry 3 plays, currentIndex is 4, becomes 2, and RunNextCinematic
			// replays entry 2.
			currentIndex -= 2;
			if (currentIndex <= 0)
			{
				currentIndex = 0;
			}

			RunNextCinematic();
		}

		/// <summary>
		/// Clears the running markers before RunNextCinematic, since RunCinematic rejects a new
		/// cinematic while either is set.
		/// </summary>
		private void FinishCinematicRoutine()
		{
			Debug.Log("Completed CinematicRoutine.");
			this.runningCinematicCoroutine = null;
			m_cinematicData = null;

			if (m_leftGraphicController != null)
			{
				Destroy(m_leftGraphicController.gameObject);
				m_leftGraphicController = null;
			}

			if (m_rightGraphicController != null)
			{
				Destroy(m_rightGraphicController.gameObject);
				m_rightGraphicController = null;
			}

			RunNextCinematic();
		}

		/// <summary>
		/// Logs an error instead of throwing when nobody is subscribed.
		/// </summary>
		public void DispatchDoneEvent()
		{
			if (m_doneEvent == null)
			{
				LogIt.Error(new object[]
				{
					this,
					"Done but no one noticed"
				});
				return;
			}
			m_doneEvent();
		}

		private void DisplayDialogueIndex(int dialogueIndex)
		{
			if (m_dialogueAdvanceSfx != null)
			{
				AudioManager.instance.PlaySoundEffect(m_dialogueAdvanceSfx);
			}

			DialogueData currentDialogue = m_cinematicData.dialogueLines[dialogueIndex];

			// Sets the animator parameter, and the branch below reads it back through the getter,
			// so the side shown follows the animator's stored value.
			portraitPosition = currentDialogue.portraitSide;

			if (portraitPosition == LeftRight.Right)
			{
				// A missing text id blanks that side's text and logs an error instead of showing
				// the raw id.
				if (Localization.HasTextId(currentDialogue.dialogue))
				{
					Debug.Log(currentDialogue.dialogue);
					m_rightDialogueText.text = Localization.GetText(currentDialogue.dialogue, null);
				}
				else
				{
					m_rightDialogueText.text = string.Empty;
					LogIt.Error(new object[]
					{
						"CinematicPopup",
						"Missing TextId for " + currentDialogue.dialogue
					});
				}

				// Only the speaking side's text and name are updated; the other side keeps
				// whatever it showed before.
				m_rightCharacterNameText.text = m_mivilinDb.GetLocalizedName(currentDialogue.npcId);
			}
			else
			{
				if (Localization.HasTextId(currentDialogue.dialogue))
				{
					Debug.Log(currentDialogue.dialogue);
					m_leftDialogueText.text = Localization.GetText(currentDialogue.dialogue, null);
				}
				else
				{
					m_leftDialogueText.text = string.Empty;
					LogIt.Error(new object[]
					{
						"CinematicPopup",
						"Missing TextId for " + currentDialogue.dialogue
					});
				}

				m_leftCharacterNameText.text = m_mivilinDb.GetLocalizedName(currentDialogue.npcId);
			}
			UpdatePortraitImage(currentDialogue);
		}

		private void UpdatePortraitImage(DialogueData currentDialogue)
		{
			switch (currentDialogue.portraitSide)
			{
				case LeftRight.Left:
					// Loads a graphic when the side has none or a different NPC was last
					// requested, so consecutive lines by the same NPC reuse the loaded graphic.
					if (m_leftGraphicController == null || (m_leftGraphicController != null && m_leftNpcLoadedId != currentDialogue.npcId))
					{
						if (m_leftGraphicController != null)
						{
							Destroy(m_leftGraphicController.gameObject);
							m_leftGraphicController = null;
						}

						m_leftNpcLoadedId = currentDialogue.npcId;

						MivilinData data = null;
						// If the NPC is not in the database, the id is still recorded but no
						// graphic is requested, so the controller stays null and the next line
						// retries.
						if (m_mivilinDb.TryGetData(currentDialogue.npcId, out data))
						{
							// The controller is stored only when the loader calls
							// LoadedLeftCallback.
							m_npcGraphicLoaderLeft.GetGraphicInstance(currentDialogue.npcId, data.npcAnimationData, LoadedLeftCallback, leftPortrait.transform);
						}
					}
					break;
				case LeftRight.Right:
					if (m_rightGraphicController == null || (m_rightGraphicController != null && m_rightNpcLoadedId != currentDialogue.npcId))
					{
						if (m_rightGraphicController != null)
						{
							Destroy(m_rightGraphicController.gameObject);
							m_rightGraphicController = null;
						}

						m_rightNpcLoadedId = currentDialogue.npcId;

						MivilinData data = null;
						if (m_mivilinDb.TryGetData(currentDialogue.npcId, out data))
						{
							m_npcGraphicLoaderRight.GetGraphicInstance(currentDialogue.npcId, data.npcAnimationData, LoadedRightCallback, rightPortrait.transform);
						}
					}
					break;
				// Any side other than Left or Right only logs an error and leaves both portraits
				// unchanged.
				default:
					Debug.LogError("Wow something went really wrong. currentDialogue.portraitSide: " + currentDialogue.portraitSide);
					break;
			}
		}

		private void LoadedLeftCallback(CollectNpcGraphicController collectNpcGraphicController)
		{
			m_leftGraphicController = collectNpcGraphicController;
		}

		private void LoadedRightCallback(CollectNpcGraphicController collectNpcGraphicController)
		{
			m_rightGraphicController = collectNpcGraphicController;
		}

		/// <summary>
		/// Stores the speaking side as an integer parameter on cinemaAnimator, named by
		/// leftRightPropertyName.
		/// </summary>
		LeftRight portraitPosition
		{
			get
			{
				return (LeftRight)cinemaAnimator.GetInteger(leftRightPropertyName);
			}
			set
			{
				cinemaAnimator.SetInteger(leftRightPropertyName, (int)value);
			}
		}
		#endregion
	}
}
