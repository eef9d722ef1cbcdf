/*
 * Gathers the collection mode's scene dependencies into one component. Services, databases,
 * controllers and view models assigned in the inspector are held in serialized fields and exposed
 * through read-only properties. The popup service and the save service are not stored; they are
 * read from their singletons each time. FSM actions derived from CollectionAction find this
 * component on their FSM owner's GameObject and read everything through it. On Start,
 * CheckForNulls logs one error for each missing reference it checks, so wiring mistakes show up in
 * the log without stopping the scene.
 */
using UnityEngine;
using LitJson;
using HutongGames.PlayMaker;
using QuameVio.Popups;
using QuameVio.ExampleProject;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class CollectionFsmReferences : MonoBehaviour
    {
        /// <summary>
        /// Each field is set in the inspector; a field left empty stays null and its property then
        /// returns null.
        /// </summary>
        [SerializeField] private MissionService m_missionService;
        [SerializeField] private CollectionHudManager m_hud;
        [SerializeField] private CinematicDatabase m_cinematicDatabase;
        [SerializeField] private MivilinDatabase m_mivilinDatabase;
        [SerializeField] private CollectionController m_collectionController;
        [SerializeField] private HeartService m_heartService;
        [SerializeField] private BoosterDatabase m_boosterDatabase;
        [SerializeField] private CoinBagController m_coinMineController;
        [SerializeField] private IconDatabase _mIconDatabase;
        [SerializeField] private CollectionViewModel m_collectionViewModel;
        [SerializeField] private ReloadOnNewDailyGift _mDailyGiftReloader;
        [SerializeField] private CollectionPanesController m_collectionPanesController;
        [SerializeField] private PlacematViewModel m_placematGrid;
        [SerializeField] private IamLocationSaleButton m_iamLocationSaleButtonObject;
    
        public IMissionService missionService { get { return m_missionService; } }
        /// <summary>
        /// No field backs this property; the singleton instance is fetched each time it is read.
        /// </summary>
        public IPopupService popupService { get { return QuameVio.Popups.NewPopupService.Instance; } }
        public CollectionHudManager hud { get { return m_hud; } }
        public LannodexSaveService saveService { get { return LannodexSaveService.Instance; } }
        public CinematicDatabase cinematicDatabase { get { return m_cinematicDatabase; } }
        public MivilinDatabase mivilinDatabase { get { return m_mivilinDatabase; } }
        public CollectionController collectionController { get { return m_collectionController; } }
        public HeartService heartService { get { return m_heartService; } }
        public BoosterDatabase boosterDatabase { get { return m_boosterDatabase; } }
        /// <summary>
        /// The property and field names differ, but this returns the controller assigned to
        /// m_coinMineController.
        /// </summary>
        public CoinBagController CoinBagController { get { return m_coinMineController; } }
        public IconDatabase IconDatabase { get { return _mIconDatabase; } }
        public ReloadOnNewDailyGift DailyGiftReloader { get { return _mDailyGiftReloader; } }
        public CollectionViewModel CollectionViewModel { get { return m_collectionViewModel; } }
        public CollectionPanesController PanesController { get { return m_collectionPanesController; } }
        public PlacematViewModel PlacematGrid { get { return m_placematGrid; } }
        public IamLocationSaleButton IamLocationSaleButtonObject { get { return m_iamLocationSaleButtonObject; } }

        /// <summary>
        /// Start runs after the serialized fields are assigned, so the check sees the inspector
        /// wiring as loaded.
        /// </summary>
        void Start()
        {
            CheckForNulls();
        }

        /// <summary>
        /// Only logs: nothing is disabled or thrown. The view model, panes controller and sale
        /// button fields are not checked here.
        /// </summary>
        void CheckForNulls()
        {
            if (m_missionService == null)
                LogIt.Error(this, "null m_missionService");
            if (m_hud == null)
                LogIt.Error(this, "null m_hud");

            // Reads the singleton property rather than a field, so this reports a save service
            // instance that does not exist yet at Start.
            if (saveService == null)
                LogIt.Error(this, "null SaveService");

            if (m_cinematicDatabase == null)
                LogIt.Error(this, "null m_cinematicDatabase");
            if (m_mivilinDatabase == null)
                LogIt.Error(this, "null m_mivilinDatabase");
            if (m_collectionController == null)
                LogIt.Error(this, "null m_collectionController");
            if (m_heartService == null)
                LogIt.Error(this, "null m_heartService");
            if (m_boosterDatabase == null)
                LogIt.Error(this, "null m_boosterDatabase");
            if (m_coinMineController == null)
                LogIt.Error(this, "null m_coinMineController");
            if (_mIconDatabase == null)
                LogIt.Error(this, "null _mIconDatabase");
            if (_mDailyGiftReloader == null)
                LogIt.Error(this, "null _mDailyGiftReloader");
            if (m_placematGrid == null)
                LogIt.Error(this, "null placematgrid");
        }
    }
}
