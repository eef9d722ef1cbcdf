/*
 * Keeps the placemat's list of NPC view models in step with the NPC records of the current
 * IPlacematModel, and relays changes to listeners through PropertyChanged. Setting Model fills in
 * missing NPC records and converts saved mat positions into tile positions once. It then
 * reconciles view models: NPCs that left the current location are destroyed, and NPCs newly at it
 * are created on the nearest free tile. Drags reported by the NPC view models drive the drop
 * checks and the snapping through IsVacant, and storage animations send NPCs back to "INVENTORY".
 * Each frame the AI manager walks the NPCs, with the same m_npcViewModels dictionary shared across
 * all of these paths.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class PlacematViewModel : BasePlacematGrid, IPlacematViewModel
    {
        #region Inspector

        /// <summary>
        /// Passed as-is to every PlacematNpcViewModel created in CreateNpc.
        /// </summary>
        [FormerlySerializedAs("scaler")][SerializeField] private RectTransform m_scaler;
        [SerializeField] private AudioClip m_npcDroppedSfx;

        /// <summary>
        /// Cleared while an NPC is held by NpcPickupAction and set again on drop; Update also
        /// requires InputLocker.AllInputAllowed before the AI may walk anyone.
        /// </summary>
        [SerializeField] private bool m_walkingEnabled = true;
        /// <summary>
        /// These walking values are handed to PlacematAiManager.RunWalkingAiInData each frame.
        /// </summary>
        [SerializeField] private float m_walkingSpeed = 150f;
        [SerializeField] private float m_minIdleTime = 2.5f;
        [SerializeField] private float m_maxIdleTime = 5f;

        [SerializeField] private ScrollRect m_scrollRect;

        private IPlacematModel m_modelBackingField;

        private string m_locationIdBackingField;

        public IPlacematModel Model
        {
            get { return m_modelBackingField; }
            // The order matters: the new model must be stored before the tile-space pass and the
            // reconciliation run, because both read Model rather than value. Reconciliation and
            // the "NpcViewModels" notification run even when SetProperty reports no change, and
            // also when value is null.
            set
            {
                if (value != null)
                {
                    // A model with no NPC records gets a freshly generated set, so later code can
                    // rely on Npcs being non-empty.
                    if (value.Npcs == null || value.Npcs.Length <= 0)
                    {
                        value.Npcs = CreatePlacematModelNpcs(value);
                    }
                }

                SetProperty(ref m_modelBackingField, value, "Model");
                if (value != null)
                {
                    UpdatePlayerDataToTileSpacesIfNeeded(value.PlayerData);
                }
                RemoveUnneededNpcViewModels();
                AddMissingNpcViewModels();
                OnPropertyChanged("NpcViewModels");
            }
        }

        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Returns true only when the value actually changed. Equality is tested with
        /// object.Equals, so reference types compare by reference unless they override Equals. A
        /// missing property name is logged and nothing is assigned.
        /// </summary>
        protected bool SetProperty<T>(ref T privateBackingField, T newValue, string propertyName = null)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                LogIt.Error(this, "missing propertyName");
                return false;
            }

            if (Equals(privateBackingField, newValue))
            {
                return false;
            }
            privateBackingField = newValue;

            OnPropertyChanged(propertyName);

            return true;
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                LogIt.Error(this, "missing propertyName");
                return;
            }
            // The handler is read twice, so it is not copied to a local first; any subscriber list
            // present at the check is invoked synchronously.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Unity Lifecycle

        private PlacematAiManager m_aiManager;

        private void Awake()
        {
            // The AI manager is created in Awake, so Update, which uses it, must not run before
            // Awake.
            m_aiManager = new PlacematAiManager(this);
        }

        private PlacematPlayerData m_tempPlacematModel;
        private const string ThisName = "PlacematViewModel";

        /// <summary>
        /// Asks CreateNpc for a view model for every NPC record at the current location that has
        /// none yet. NPCs at other locations, or already in m_npcViewModels, are skipped.
        /// </summary>
        private void AddMissingNpcViewModels()
        {
            if (Model == null)
            {
                LogIt.Warn(this, "missing Model");
                return;
            }

            var allNpcs = Model.Npcs;
            var currentLocation = Model.LocationId;

            for (var i = 0; i < allNpcs.Length; ++i)
            {
                if (allNpcs[i].location != currentLocation)
                {
                    continue;
                }

                if (m_npcViewModels.ContainsKey(allNpcs[i].uniqueNpcId))
                {
                    continue;
                }

                // new NPC
                CreateNpc(allNpcs[i]);
            }

        }

        /// <summary>
        /// A one-time migration of saved mat positions into tile positions, guarded by
        /// TileSpacesHaveBeenAssigned. When there are no NPC records the flag stays false, so the
        /// conversion is attempted again on the next Model assignment.
        /// </summary>
        private void UpdatePlayerDataToTileSpacesIfNeeded(LannodexPlayerData playerData)
        {
            if (playerData == null)
            {
                LogIt.Error(this, "UpdatePlayerDataToTileSpacesIfNeeded received a null playerData");
                return;
            }

            if (playerData.placematPositions.TileSpacesHaveBeenAssigned)
            {
                return;
            }
            if (playerData.placematPositions.npcs != null && playerData.placematPositions.npcs.Length > 0)
            {
                // assign tilespaces
                var cachedPositions = new HashSet<int2>();
                for (int i = 0; i < playerData.placematPositions.npcs.Length; ++i)
                {
                    NpcPlacematData npcPlacematData = playerData.placematPositions.npcs[i];
                    string npcId = npcPlacematData.npcId;
                    MivilinData npcMivilinData;
                    if (!MivilinDatabase.Instance.TryGetData(npcId, out npcMivilinData))
                    {
                        LogIt.Error(this, "Cannot find sData for " + npcId);
                        continue;
                    }

                    var npcMatPosition = npcPlacematData.matPosition;
                    int2 npcTileSize = npcMivilinData.tileSize;
                    // The mat position is converted to the tile that holds the NPC's footprint.
                    // The nearest vacant tile is then searched for around it, using blocked tiles
                    // computed from the current Model for this unique id.
                    int2 npcTilePosition = GetTilePositionFromLocalPosition(npcMatPosition, npcTileSize);
                    cachedPositions.Clear();
                    FillBlockedTilePositions(ref cachedPositions, Model, npcPlacematData.uniqueNpcId);

                    int2? nearestVacantTilePosition = GetNearestVacantTilePosition(npcTilePosition, npcTileSize, GridSize, cachedPositions);
                    // If no vacant tile exists, the NPC keeps the tile converted directly from its
                    // mat position, even if that tile overlaps another NPC.
                    npcPlacematData.tilePosition = nearestVacantTilePosition.HasValue
                                                 ? nearestVacantTilePosition.Value
                                                 : npcTilePosition;
                    // The updated record is stored back at index i so that the player data holds
                    // the new tile.
                    playerData.placematPositions.npcs[i] = npcPlacematData;
                }

            }
            else
            {
                LogIt.Warn(this, "UpdatePlayerDataToTilesSpacesIfNeeded could not find any npcs to update.");
                return;
            }

            playerData.placematPositions.TileSpacesHaveBeenAssigned = true;
        }

        private readonly HashSet<int2> m_cachedPositions = new HashSet<int2>();

        private readonly OneToOneDictionary<string, IPlacematNpcViewModel> m_npcViewModels = new OneToOneDictionary<string, IPlacematNpcViewModel>();

        /// <summary>
        /// Places one NPC record on the grid as a view model. An optional animation controller can
        /// be handed over for the NPC's view object. Failures either return after logging, or send
        /// the NPC to "INVENTORY" through SetNpcLocationInData, which itself re-runs
        /// reconciliation.
        /// </summary>
        public void CreateNpc(NpcPlacematData npcPlacematData, CollectNpcAnimController npcAnimController = null)
        {
            if (Model == null)
            {
                LogIt.Error(this, "CreateNpc experienced a null Model");
                return;
            }
            if (string.IsNullOrEmpty(Model.LocationId))
            {
                LogIt.Error(this, "Cannot CreateNpc for a null or empty LocationId");
                return;
            }
            if (npcPlacematData.location != Model.LocationId)
            {
                LogIt.Warn(this, "Not creating Npc " + npcPlacematData + " because they are at location " + npcPlacematData.location + " but the current location is " + Model.LocationId);
                return;
            }

            var uniqueNpcId = npcPlacematData.uniqueNpcId;

            if (string.IsNullOrEmpty(uniqueNpcId))
            {
                LogIt.Error(this, "received a null or missing uniqueNpcId for npc type " + npcPlacematData.npcId);
                return;
            }

            // the others on this location: the npc itself may already be in the model here
            int npcsOnGrid = GetNpcsCountOnGrid() - (Array.Exists(Model.Npcs, n => n.uniqueNpcId == uniqueNpcId && n.location == Model.LocationId) ? 1 : 0);
            // For example, with 30 records at this location including this NPC, the count is 29
            // and creation proceeds. With 30 other NPCs already here, the NPC is moved to
            // inventory instead.
            if (npcsOnGrid >= 30)
            {
                LogIt.Warn(this, "Cannot create new npcs since we have reached limit on this location. So putting npc:" + npcPlacematData.uniqueNpcId + " back in inventory");
                SetNpcLocationInData(uniqueNpcId, "INVENTORY", new int2(0));
                return;
            }

            MivilinData mivilinData;
            if (!MivilinDatabase.Instance.TryGetData(npcPlacematData.npcId, out mivilinData))
            {
                LogIt.Error(this, "Could not find data for " + npcPlacematData.npcId + " in the MivilinDatabase.");
                return;
            }

            // Golden gift boxes never get a placemat view model; they are skipped silently and
            // their record is left unchanged.
            if (mivilinData.npcType == NpcType.GOLDENGIFTBOX)
            {
                return;
            }

            FillBlockedTilePositions(ref cachedPositions, Model, uniqueNpcId);

            // The stored tile is only a starting point: the nearest vacant tile of the NPC's size
            // wins, and that tile is written to both the local copy and the model.
            int2? vacantTilePosition = GetNearestVacantTilePosition(npcPlacematData.tilePosition, mivilinData.tileSize, GridSize, cachedPositions);
            if (vacantTilePosition.HasValue)
            {
                npcPlacematData.tilePosition = vacantTilePosition.Value;
                SetTilePositionInModel(Model, uniqueNpcId, vacantTilePosition.Value);
            
                IPlacematNpcViewModel npcViewModel;
                // When a view model already exists, a supplied controller is adopted only if the
                // view model has none. Otherwise the spare controller's GameObject is destroyed so
                // that no duplicate view is left behind.
                if (m_npcViewModels.TryGetValue(uniqueNpcId, out npcViewModel))
                {
                    LogIt.Error(this, "Create NPC already had an IPlacematNpcViewModel for " + uniqueNpcId + ". Why are we double creating?");
                    if (npcAnimController != null)
                    {
                        if (npcViewModel.ExistingAnimController != null)
                        {
                            Destroy(npcAnimController.gameObject);
                        }
                        else
                        {
                            npcViewModel.ExistingAnimController = npcAnimController;
                        }
                    }
                }
                else
                {
                    npcViewModel = new PlacematNpcViewModel(uniqueNpcId, npcPlacematData.npcId, Model, m_scaler, Model.PickUpAndStorageAllowed, npcAnimController);
                    // The handler is subscribed only when the add succeeded, so DestroyNpcMvvm's
                    // unsubscribe pairs with exactly one subscription.
                    var success = m_npcViewModels.TryAddKeyValue(npcPlacematData.uniqueNpcId, npcViewModel);
                    if (!success)
                    {
                        LogIt.Error(this, "Unable to add " + npcPlacematData.uniqueNpcId + ", " + npcViewModel + " to m_npcViewModels.");
                    }
                    else
                    {
                        npcViewModel.PropertyChanged += HandleNpcViewModelPropertyChanged;
                    }
                }

                // The world-space center of the footprint is converted into NpcParentTransform's
                // local space, and z is dropped by the Vector2 cast.
                var viewModelPosition = (Vector2) NpcParentTransform.InverseTransformPoint(GetWorldCenterPosition(npcPlacematData.tilePosition, mivilinData.tileSize));
                npcViewModel.PlacematLocalPosition = viewModelPosition;

                OnPropertyChanged("NpcViewModels");
            }
            else
            {
                LogIt.Warn(this, "There was no position found on the grid. Put it back in inventory");
                SetNpcLocationInData(npcPlacematData.uniqueNpcId, "INVENTORY", new int2(0));
            }
        }

        /// <summary>
        /// Tests only overlap with other NPCs at the current location, not grid bounds. It returns
        /// false whenever the model, its NPC list or the location is missing, so a missing model
        /// reads as occupied.
        /// </summary>
        public bool IsVacant(int2 tilePosition, int2 tileSize, string uniqueNpcIdToIgnore = null)
        {
            if (Model == null)
            {
                LogIt.Warn(this, "IsVacant cannot find playerData.");
                return false;
            }
            var allNpcs = Model.Npcs;
            if (allNpcs == null)
            {
                LogIt.Warn(this, "IsVacant cannot find npcData.");
                return false;
            }
            var currentLocation = Model.LocationId;
            if (string.IsNullOrEmpty(currentLocation))
            {
                LogIt.Error(this, "No currentLocation!");
                return false;
            }

            m_cachedPositions.Clear();
            for (int x = 0; x < tileSize.x; ++x)
            {
                for (int y = 0; y < tileSize.y; ++y)
                {
                    // For example, tilePosition (3,4) with size (2,1) fills the set with (3,4) and
                    // (4,4). An NPC at (4,3) of size (1,2) covers (4,3) and (4,4), so it overlaps
                    // and the call returns false.
                    m_cachedPositions.Add(tilePosition + new int2(x, y));
                }
            }

            for (int i = 0; i < allNpcs.Length; ++i)
            {
                if (allNpcs[i].location != currentLocation)
                {
                    continue;
                }
                // Skipping the moving NPC's own id keeps it from blocking the tiles it already
                // occupies.
                if (allNpcs[i].uniqueNpcId == uniqueNpcIdToIgnore)
                {
                    continue;
                }
                int2 otherNpcTilePosition = allNpcs[i].tilePosition;
                string npcId = allNpcs[i].npcId;
                MivilinData npcMivilinData;
                // An NPC whose data is missing is ignored, so its tiles count as free.
                if (!MivilinDatabase.Instance.TryGetData(npcId, out npcMivilinData))
                {
                    LogIt.Error(this, "Cannot find MivilinData for npcType " + npcId);
                    continue;
                }

                var otherNpcTileSize = npcMivilinData.tileSize;
                for (int x = 0; x < otherNpcTileSize.x; ++x)
                {
                    for (int y = 0; y < otherNpcTileSize.y; ++y)
                    {
                        var tileToCheck = otherNpcTilePosition + new int2(x, y);
                        if (m_cachedPositions.Contains(tileToCheck))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Only three property names trigger placemat logic; the listed names are known and
        /// deliberately ignored. Any other name is logged as unsupported, so a new property raised
        /// by the NPC view model must be added here.
        /// </summary>
        private void HandleNpcViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var npcViewModel = sender as IPlacematNpcViewModel;
            if (npcViewModel == null)
            {
                LogIt.Error(this, "Expected an IPlacematNpcViewModel");
                return;
            }
            switch (e.PropertyName)
            {
                case "IsPickedUp":
                    NpcPickupAction(npcViewModel);
                    break;
                case "PlacematPosition":
                    HandleNpcPlacematPositionChanged(npcViewModel);
                    break;
                case "NpcFinishedStorageAnimation":
                    HandleNpcFinishedStorageAnimation(npcViewModel);
                    break;
                case "RequestSpawnCoinBagAsync":
                case "IsWalking":
                case "Direction":
                case "EarliestWalkTime":
                case "PickUpEnabled":
                case "TriggerDestroy":
                case "ShouldWave":
                case "BlockedFromDropped":
                case "ExistingAnimController":
                case "TargetTilePosition":
                case "TilePosition":
                    break;
                default:
                    LogIt.Error(this, "PropertyName " + e.PropertyName + " is not supported.");
                    break;
            }
        }

        /// <summary>
        /// SetNpcLocationInData already reconciles and removes this view model, so the later
        /// DestroyNpcMvvm finds nothing and returns early.
        /// </summary>
        private void HandleNpcFinishedStorageAnimation(IPlacematNpcViewModel npcViewModel)
        {
            SetNpcLocationInData(npcViewModel.UniqueNpcId, "INVENTORY", new int2(0, 0));
            DestroyNpcMvvm(npcViewModel.UniqueNpcId);
        }

        /// <summary>
        /// While the NPC is held, its current local position is mapped to a tile, and the
        /// drop-blocked flag is updated live so the view can show whether a drop here would
        /// succeed.
        /// </summary>
        private void HandleNpcPlacematPositionChanged(IPlacematNpcViewModel npcViewModel)
        {
            if (npcViewModel.IsPickedUp)
            {
                int2 tileSize = MivilinDatabase.Instance.GetTileSize(npcViewModel.NpcTypeId);
                int2 tilePosition = GetTilePositionFromLocalPosition(npcViewModel.PlacematLocalPosition, tileSize);
                npcViewModel.BlockedFromDropping = !IsVacant(tilePosition, tileSize, npcViewModel.UniqueNpcId);
            }
        }

        /// <summary>
        /// Runs on every IsPickedUp change. Picking an NPC up only stops walking. Putting it down
        /// resumes walking, clears the blocked flag, and either snaps the NPC to the center of the
        /// tile under it or returns it to the tile last stored in the model.
        /// </summary>
        private void NpcPickupAction(IPlacematNpcViewModel npcViewModel)
        {
            m_walkingEnabled = (npcViewModel == null || !npcViewModel.IsPickedUp);

            if (npcViewModel == null || npcViewModel.IsPickedUp)
            {
                return;
            }
            npcViewModel.BlockedFromDropping = false;
            int2 tileSize = MivilinDatabase.Instance.GetTileSize(npcViewModel.NpcTypeId);
            int2 tilePosition = GetTilePositionFromLocalPosition(npcViewModel.PlacematLocalPosition, tileSize);
            LogIt.Garth(this, "Calculated tilePosition " + tilePosition + " from PlacematPosition " + npcViewModel.PlacematLocalPosition);

            // On a vacant tile the model is updated first, so the tile stored in the model and the
            // on-screen position agree after the drop.
            if (IsVacant(tilePosition, tileSize, npcViewModel.UniqueNpcId))
            {
                SetTilePositionInModel(Model, npcViewModel.UniqueNpcId, tilePosition);
                npcViewModel.PlacematLocalPosition = (Vector2) NpcParentTransform.InverseTransformPoint(GetWorldCenterPosition(tilePosition, tileSize));
            }
            else
            {
                tilePosition = GetTilePositionFromModel(Model, npcViewModel.UniqueNpcId);
                var localPosition = (Vector2) NpcParentTransform.InverseTransformPoint(GetWorldCenterPosition(tilePosition, tileSize));
                LogIt.Garth(this, "Setting tile position to " + tilePosition + " and PlacematPosition to " + localPosition);
                npcViewModel.PlacematLocalPosition = localPosition;
            }

            if (m_npcDroppedSfx != null)
            {
                AudioManager.instance.PlaySoundEffect(m_npcDroppedSfx);
            }
        }

        /// <summary>
        /// Returns the first record with a matching unique id; when none matches it logs and falls
        /// back to tile (0,0).
        /// </summary>
        private int2 GetTilePositionFromModel(IPlacematModel model, string uniqueNpcId)
        {
            for (int i = 0; i < model.Npcs.Length; ++i)
            {
                if (model.Npcs[i].uniqueNpcId != uniqueNpcId)
                {
                    continue;
                }
                return model.Npcs[i].tilePosition;
            }
            LogIt.Error(this, "Could not find a tile position for " + uniqueNpcId);
            return int2.zero;
        }

        /// <summary>
        /// Changes only the first matching record and silently does nothing when the id is absent.
        /// </summary>
        private void SetTilePositionInModel(IPlacematModel model, string uniqueNpcId, int2 tilePosition)
        {
            for (int i = 0; i < model.Npcs.Length; ++i)
            {
                if (model.Npcs[i].uniqueNpcId != uniqueNpcId)
                {
                    continue;
                }
                model.Npcs[i].tilePosition = tilePosition;
                break;
            }
        }

        /// <summary>
        /// Unsubscribes before setting TriggerDestroy, so this placemat never handles the destroy
        /// notification of a view model it is letting go. Unknown ids are ignored.
        /// </summary>
        private void DestroyNpcMvvm(string npcUniqueId)
        {
            LogIt.Garth(this, "Destroying " + npcUniqueId);

            IPlacematNpcViewModel npcViewModel;
            if (!m_npcViewModels.TryGetValue(npcUniqueId, out npcViewModel))
            {
                return;
            }

            npcViewModel.PropertyChanged -= HandleNpcViewModelPropertyChanged;
            npcViewModel.TriggerDestroy = true;
            var success = m_npcViewModels.TryRemoveKey(npcViewModel.UniqueNpcId);
            if (!success)
            {
                LogIt.Error(this, "Unable to find " + npcViewModel.UniqueNpcId);
            }
        }

        /// <summary>
        /// Moves an NPC record to another location and tile, then reconciles view models. A pending
        /// coin bag is tapped first while the view model still exists. Moving into "INVENTORY"
        /// always resets the tile to (0,0), whatever tile was passed in.
        /// </summary>
        public void SetNpcLocationInData(string uniqueNpcId, string location, int2 tilePosition)
        {
            for (int i = 0; i < Model.Npcs.Length; ++i)
            {
                if (Model.Npcs[i].uniqueNpcId != uniqueNpcId)
                {
                    continue;
                }
                // If the record has a coin bag but no view model exists, only an error is logged
                // and the move still happens.
                if (Model.Npcs[i].HasCoinBag)
                {
                    IPlacematNpcViewModel npcViewModel;
                    if (m_npcViewModels.TryGetValue(uniqueNpcId, out npcViewModel))
                    {
                        npcViewModel.ForceTapBag();
                    }
                    else
                    {
                        LogIt.Error(this, "Unexpected SetNpcLocationInData for an npc not out.");
                    }
                }
                Model.Npcs[i].location = location;

          
                int previousModelHash = Model.GetHashCode();
                int previousDataHas = LannodexSaveService.Instance.playerData.GetHashCode();

                if (location == "INVENTORY")
                {
                    tilePosition = new int2(0, 0);
                }
                Model.Npcs[i].tilePosition = tilePosition;

                // Reconciliation destroys the view model when the new location differs from the
                // current one. It also creates one when an inventory NPC is moved onto the current
                // location.
                RemoveUnneededNpcViewModels();
                AddMissingNpcViewModels();
                OnPropertyChanged("NpcViewModels");
                return;
            }
            LogIt.Error("PlacematPresenter", "Unable to find npcId " + uniqueNpcId);
        }

        /// <summary>
        /// Counts NPC records at the current location, whether or not they have view models yet; it
        /// returns 0 when the model, the list or the location is missing.
        /// </summary>
        public int GetNpcsCountOnGrid()
        {
            if (Model == null || Model.Npcs == null || string.IsNullOrEmpty(Model.LocationId))
            {
                return 0;
            }
            var sizez = 0;
            foreach (var npc in Model.Npcs)
            {
                if (npc.location == Model.LocationId)
                {
                    sizez++;
                }
            }
            return sizez;
        }

        /// <summary>
        /// Scrolls horizontally by how far the target sits from the viewport's center, clamped to
        /// the 0 to 1 scroll range and tweened over one second. For example, a target at viewport x
        /// 0.8 with scroll 0.6 gives 0.9, while a target at 0.9 with scroll 0.7 gives 1.1, which is
        /// clamped to 1.
        /// </summary>
        public void PanTo(Vector3 targetPosition)
        {
            Vector3 screenPosition = Camera.main.WorldToViewportPoint(targetPosition);

            float difference = screenPosition.x - 0.5f;
            float newPosition = m_scrollRect.horizontalNormalizedPosition + difference;
            if (newPosition < 0)
            {
                newPosition = 0;
            }
            else if (newPosition > 1)
            {
                newPosition = 1;
            }
            m_scrollRect.DOHorizontalNormalizedPos(newPosition, 1);
        }

        public int2 GetCenterTile()
        {
            // Integer division rounds down, so a 41 by 29 grid gives (20,14).
            int2 center = new int2(GridSize.x / 2, GridSize.y / 2);
            return center;
        }

        /// <summary>
        /// Scratch set used by the tile-space pass and CreateNpc. CreatePlacematModelNpcs declares
        /// a local set of the same name and never touches this field.
        /// </summary>
        private HashSet<int2> cachedPositions = new HashSet<int2>();

        /// <summary>
        /// Builds first-time NPC records from the unlocked ids, with each unique id equal to its
        /// npc id. NPCs start near tile (20,14), or (30,5) for "PapaMivilin". Ids without database
        /// data are dropped. An empty unlocked list yields an empty array.
        /// </summary>
        private NpcPlacematData[] CreatePlacematModelNpcs(IPlacematModel model)
        {
            var unlockedNpcIds = MivilinDatabase.Instance.GetUnlockedNpcIds(model.PlayerData);
            if (unlockedNpcIds == null || unlockedNpcIds.Count <= 0)
            {
                LogIt.Error(ThisName, "CreatePlacematModel could not GetUnlockedNpcIds");
                return new NpcPlacematData[0];
            }
            List<NpcPlacematData> npcs = new List<NpcPlacematData>();
            HashSet<int2> cachedPositions = new HashSet<int2>();
            foreach (var unlockedNpcId in unlockedNpcIds)
            {
                if (string.IsNullOrEmpty(unlockedNpcId))
                {
                    LogIt.Error(ThisName, "Received a null or empty npcId");
                    continue;
                }
                MivilinData mivilinData;
                if (MivilinDatabase.Instance.TryGetData(unlockedNpcId, out mivilinData))
                {
                    var desiredTilePlacement = new int2(20, 14);
                    var npcLocation = "villageLocation";
                    // Purchase-only NPCs are stored as "INVENTORY", but they still receive and
                    // reserve a grid tile.
                    if (mivilinData.mivilinUnlockType==UnlockType.PURCHASEONLY)
                    {
                        npcLocation = "INVENTORY";
                    }

                    if (unlockedNpcId == "PapaMivilin")
                    {
                        desiredTilePlacement = new int2(30, 5);
                    }

                    int2? nearestVacantTilePosition = GetNearestVacantTilePosition(desiredTilePlacement, mivilinData.tileSize, GridSize, cachedPositions);
                    if (nearestVacantTilePosition.HasValue)
                    {
                        NpcPlacematData npcPlacematData = new NpcPlacematData(unlockedNpcId, unlockedNpcId, npcLocation, nearestVacantTilePosition.Value);
                        npcs.Add(npcPlacematData);
                        // Only the chosen origin tile is added to the reserved set, not the whole
                        // footprint of the NPC.
                        cachedPositions.Add(nearestVacantTilePosition.Value);
                    }
                    else
                    {
                        // When no tile is free, the NPC is still kept, in inventory at (0,0).
                        LogIt.Error(this, "Forcing it in inventory, No vacant tile found for npc :" + mivilinData.mivilinId);
                        NpcPlacematData npcPlacematData = new NpcPlacematData(unlockedNpcId, unlockedNpcId, "INVENTORY", new int2(0, 0));
                        npcs.Add(npcPlacematData);
                    }
                }
                else
                {
                    LogIt.Error(ThisName, "Unable to find mivilinData for " + unlockedNpcId);
                }
            }
            if (npcs.Count <= 0)
            {
                LogIt.Error(ThisName, "Unable to generate placemat data.");
            }
            return npcs.ToArray();
        }
#pragma warning restore 1591

        #endregion

        #region IPlacematViewModel
        /// <summary>
        /// Each frame, a non-null model lets the AI manager advance walking over all current view
        /// models. "NpcViewModels" is then raised every frame, so listeners must cope with
        /// per-frame notifications.
        /// </summary>
        private void Update()
        {
            if (Model == null)
            {
                return;
            }
            var currentLocation = Model.LocationId;

            var walkingIsAllowed = m_walkingEnabled && QuameVio.BubbleShooter.InputLocker.AllInputAllowed;

            m_aiManager.RunWalkingAiInData(walkingIsAllowed, m_npcViewModels, m_walkingSpeed, m_minIdleTime, m_maxIdleTime);
            OnPropertyChanged("NpcViewModels");

            if (Input.GetKeyDown(KeyCode.Quote))
            {
                DebugLogToConsole();
                TestTilePositionsAndLocalPositionCalculations();
            }
        }

        private void TestTilePositionsAndLocalPositionCalculations() {
        }

        private void DebugLogToConsole()
        {
        }

        /// <summary>
        /// Every read builds a new array snapshot from the dictionary's values.
        /// </summary>
        public IPlacematNpcViewModel[] NpcViewModels { get { return m_npcViewModels.Values.ToArray(); } }

        /// <summary>
        /// Reads and writes go through Model with no null check, so Model must be set first.
        /// Changing the location rebuilds the view models for the new location.
        /// </summary>
        public string LocationId
        {
            get { return Model.LocationId; }
            set
            {
                Model.LocationId = value;
                OnPropertyChanged("LocationId");
                RemoveUnneededNpcViewModels();
                AddMissingNpcViewModels();
                OnPropertyChanged("NpcViewModels");
            }
        }

        private readonly List<string> m_uniqueIdsOfNpcViewModelsToRemove = new List<string>();
        /// <summary>
        /// Destroys view models whose NPC record is at another location; view models whose id has
        /// no record in Model.Npcs are kept. Ids are collected first and destroyed afterwards,
        /// because DestroyNpcMvvm removes entries from m_npcViewModels, which cannot change while
        /// it is being enumerated.
        /// </summary>
        private void RemoveUnneededNpcViewModels()
        {
            if (Model == null)
            {
                LogIt.Warn(this, "Null Model");
                return;
            }
            m_uniqueIdsOfNpcViewModelsToRemove.Clear();
            var currentLocation = Model.LocationId;
            foreach (var npcViewModelId in m_npcViewModels.Keys)
            {
                foreach (var npcPlacematData in Model.Npcs)
                {
                    if (npcPlacematData.uniqueNpcId != npcViewModelId)
                    {
                        continue;
                    }
                    if (npcPlacematData.location == currentLocation)
                    {
                        continue;
                    }
                    m_uniqueIdsOfNpcViewModelsToRemove.Add(npcViewModelId);
                    break;
                }
            }

            for (int i = 0; i < m_uniqueIdsOfNpcViewModelsToRemove.Count; i ++)
            {
                DestroyNpcMvvm(m_uniqueIdsOfNpcViewModelsToRemove[i]);
            }
        }
        #endregion
    }
}
