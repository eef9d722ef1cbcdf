/*
 * Debug popup showing which cohort is forced for each of several experiment groups. Every public
 * Force…Cohort method writes the given string straight into its own label, with no validation or
 * formatting, so a label keeps whatever text it was last given. On enable the base popup setup
 * runs first, followed by ResetCohortsTexts. Callers supply the cohort names; this class only
 * displays them.
 */
using UnityEngine;
using UnityEngine.UI;

using QuameVio.BubbleShooter;


namespace QuameVio.Lannodex
{
	public class ABTestingCheatPopup : ClosePopup
	{
		[SerializeField] private Text m_ftueForcedCohortText = null;
		[SerializeField] private Text m_levelStructureForcedCohortText = null;
		[SerializeField] private Text m_levelDataGroupCohortText = null;
		[SerializeField] private Text m_minimapGroupCohortText = null;
		[SerializeField] private Text m_minimapIsRogueLikeGroupCohortText = null;
		[SerializeField] private Text m_unlimitedHeartsEventGroupCohortText = null;
		[SerializeField] private Text m_levelsChallengeGroupCohortText = null;
		[SerializeField] private Text m_npcItemPricesGroupCohortText = null;
		[SerializeField] private Text m_aimlineGroupCohortText = null;
	    [SerializeField] private Text m_decorationFtueGroupCohortText = null;
	    [SerializeField] private Text m_swrveAbCohortText = null;

		const bool cheating = false;

		/// <summary>
		/// Base enable must run before the cohort labels are reset.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			ResetCohortsTexts();
		}

		/// <summary>
		/// Overwrites the label with the given text as is; a null cohort sets the label text to
		/// null.
		/// </summary>
		public void ForceFTUECohort(string cohort)
		{
			m_ftueForcedCohortText.text = cohort;
		}

		public void ForceLevelStructureCohort(string cohort)
		{
			m_levelStructureForcedCohortText.text = cohort;
		}

		public void ForceLevelDataGroupCohort(string cohort)
		{
			m_levelDataGroupCohortText.text = cohort;
		}

		public void ForceMinimapGroupCohort(string cohort)
		{
			m_minimapGroupCohortText.text = cohort;
		}

		public void ForceMinimapIsRogueLikeGroupCohort(string cohort)
		{
			m_minimapIsRogueLikeGroupCohortText.text = cohort;
		}

		public void ForceUnlimitedHeartsEventGroupCohort(string cohort)
		{
			m_unlimitedHeartsEventGroupCohortText.text = cohort;
		}

		public void ForceLevelsChallengeGroupCohort(string cohort)
		{
			m_levelsChallengeGroupCohortText.text = cohort;
		}

		public void ForceNpcItemPriceGroupCohort(string cohort)
		{
			m_npcItemPricesGroupCohortText.text = cohort;
		}

		/// <summary>
		/// Same pattern as the other Force methods: one label per experiment group, replaced on
		/// each call.
		/// </summary>
		public void ForceAimlineGroupCohort(string cohort)
    	{
    		m_aimlineGroupCohortText.text = cohort;
    	}

        public void ForceDecorationFtueGroupCohort(string cohort)
        {
            m_decorationFtueGroupCohortText.text = cohort;
        }

        public void ChangeServerTimeStatus()
		{

		}

		private void ResetCohortsTexts()
		{

		}


	}
}
