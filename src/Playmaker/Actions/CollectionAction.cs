/*
 * Abstract base for PlayMaker actions in the collection FSMs. Each protected property forwards to
 * the matching property of the CollectionFsmReferences component on the FSM owner's GameObject,
 * and Awake looks that component up.
 */
using HutongGames.PlayMaker;
using LitJson;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public abstract class CollectionAction : FsmStateAction
	{
		/// <summary>
		/// Stays null if the owner has no CollectionFsmReferences component; any forwarding
		/// property then throws a NullReferenceException when read.
		/// </summary>
		CollectionFsmReferences m_fsmReferences;

		protected CollectionAction() { }

		protected IMissionService missionService { get { return m_fsmReferences.missionService; } }
		protected QuameVio.Popups.IPopupService popupService { get { return m_fsmReferences.popupService; } }
		protected CollectionHudManager hud { get { return m_fsmReferences.hud; } }
		/// <summary>
		/// Read straight from the singleton, so this property works even without the references
		/// component.
		/// </summary>
		protected LannodexSaveService saveService { get { return LannodexSaveService.Instance; } }
        protected ReloadOnNewDailyGift DailyGiftReloader { get { return m_fsmReferences.DailyGiftReloader; } }
		protected CinematicDatabase cinematicDatabase { get { return m_fsmReferences.cinematicDatabase; } }
		protected MivilinDatabase mivilinDatabase { get { return m_fsmReferences.mivilinDatabase; } }
		protected CollectionController collectionController { get { return m_fsmReferences.collectionController; } }
		protected QuameVio.ExampleProject.HeartService heartService { get { return m_fsmReferences.heartService; } }
		protected BoosterDatabase boosterDatabase { get { return m_fsmReferences.boosterDatabase; } }
        protected CoinBagController CoinBagController { get { return m_fsmReferences.CoinBagController; } }
        protected IconDatabase IconDatabase { get { return m_fsmReferences.IconDatabase; } }
        protected CollectionViewModel CollectionViewModel { get { return m_fsmReferences.CollectionViewModel; } }
        protected PlacematViewModel PlacematViewModel { get { return m_fsmReferences.PlacematGrid; } }
        protected CollectionPanesController PanesController { get { return m_fsmReferences.PanesController; } }

		public override void Awake()
		{
			base.Awake();

			// Because of the null check, the lookup happens only while nothing is cached; a later
			// Awake keeps the component already found.
			if (m_fsmReferences == null && Owner != null) {
				m_fsmReferences = Owner.GetComponent<CollectionFsmReferences>();
			}
		}
	}
}
