using System;
using QuameVio.Windowing;
using UnityEngine;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The ViewModel will worry about updating the positions. The View will worry about combo-drags and listening to drag events.
    /// </summary>
    public class PlacematNpcViewModel : BaseViewModel, IPlacematNpcViewModel
    {
        /// <summary>
        /// Enabling this will allow the player to pick up and store this Npc.
        /// This should most normally be set to true. However, in certain cases (during POI flow, etc) we may want to disallow it temporarily.
        /// </summary>
        public bool PickUpAndStorageEnabled
        {
            get => m_pickUpAndStorageBackingField;
            private set => SetProperty(ref m_pickUpAndStorageBackingField, value, "PickUpAndStorageEnabled");
        }

        public int2 TargetTilePosition
        {
            get => m_targetTilePositionBackingField;
            set => SetProperty(ref m_targetTilePositionBackingField, value, "TargetTilePosition");
        }

        public int2 TilePosition
        {
            get
            {
                if (m_placematModel == null || m_placematModel.Npcs == null)
                {
                    LogIt.Error(this, "null m_placematModel or Npcs. Returning int2.zero for TilePosition");
                    return int2.zero;
                }

                foreach (var p in m_placematModel.Npcs)
                {
                    if (p.uniqueNpcId == UniqueNpcId)
                    {
                        return p.tilePosition;
                    }
                }

                LogIt.Error(this, $"Could not find {UniqueNpcId}. Returning int2.zero for TilePosition");
                return int2.zero;
            }
            set
            {
                if (m_placematModel == null || m_placematModel.Npcs == null)
                {
                    LogIt.Error(this, "null m_placematModel or Npcs. Cannot set TilePosition");
                    return;
                }

                for (int index = 0; index < m_placematModel.Npcs.Length; index++)
                {
                    if (m_placematModel.Npcs[index].uniqueNpcId != UniqueNpcId)
                        continue;

                    SetProperty(ref m_placematModel.Npcs[index].tilePosition, value, "TilePosition");
                    return;
                }

                LogIt.Error(this, $"Could not find {UniqueNpcId}. Could not set TilePosition");
            }
        }

        /// <summary>
        /// Meant to be set externally. This controller will contain the animation state for an NPC being picked-up and dropped onto the placement
        /// A View should use this existing controller, rather than creating a new one, so that the animation state is conserved
        /// </summary>
        public CollectNpcAnimController ExistingAnimController
        {
            get => m_existingAnimControllerBackingField;
            set => SetProperty(ref m_existingAnimControllerBackingField, value, "ExistingAnimController");
        }

        /// <summary>
        /// Normally, a pickup can be dropped on the active placemat.
        /// In some cases (showing off a new island via POI, etc), we may want dropping NPCs disabled.
        /// We do want pickup to still be available.
        /// </summary>
        public bool BlockedFromDropping
        {
            get => m_blockedFromDroppingBackingField;
            set => SetProperty(ref m_blockedFromDroppingBackingField, value, "BlockedFromDropped");
        }

        public bool NpcFinishedStorageAnimation
        {
            get => m_npcFinishedStorageAnimation;
            set => SetProperty(ref m_npcFinishedStorageAnimation, value, "NpcFinishedStorageAnimation");
        }

        public bool IsWalking
        {
            get => m_isWalkingBackingField;
            set => SetProperty(ref m_isWalkingBackingField, value, "IsWalking");
        }

        /// <summary>
        /// The direction that this view should face.
        /// </summary>
        public Vector2 Direction
        {
            get => m_directionBackingField;
            set => SetProperty(ref m_directionBackingField, value, "Direction");
        }

        public float EarliestWalkTime
        {
            get => m_earliestWalkTimeBackingField;
            set => SetProperty(ref m_earliestWalkTimeBackingField, value, "EarliestWalkTime");
        }

        public bool ShouldWave
        {
            get => m_shouldWaveBackingField;
            set => SetProperty(ref m_shouldWaveBackingField, value, "ShouldWave");
        }

        public string UniqueNpcId
        {
            get => m_uniqueNpcIdBackingField;
            private set => SetProperty(ref m_uniqueNpcIdBackingField, value, "NpcId");
        }

        public Vector2 PlacematLocalPosition
        {
            get => m_placematLocalPositionBackingField;
            set => SetProperty(ref m_placematLocalPositionBackingField, value, "PlacematPosition");
        }

        public void ForceTapBag()
        {
            LogIt.Error(this, "ForceTapBag is not implemented yet.");
        }

        public Action<CoinBag> RequestSpawnCoinBagAsync
        {
            get => m_requestSpawnCoinBagAsyncBackingField;
            set => SetProperty(ref m_requestSpawnCoinBagAsyncBackingField, value, "RequestSpawnCoinBagAsync");
        }

        public string NpcTypeId
        {
            get => m_npcTypeBackingField;
            private set => SetProperty(ref m_npcTypeBackingField, value, "NpcTypeId");
        }

        public bool IsPickedUp
        {
            get => m_isPickedUpBackingField;
            set
            {
                SetProperty(ref m_isPickedUpBackingField, value, "IsPickedUp");
                if (!m_isPickedUpBackingField)
                {
                    EarliestWalkTime = Time.time + UnityEngine.Random.Range(1f, 5f);
                }
            }
        }

        public bool TriggerDestroy
        {
            get => m_triggerDestroyBackingField;
            set => SetProperty(ref m_triggerDestroyBackingField, value, "TriggerDestroy");
        }

        public RectTransform ScalerParent
        {
            get => m_scalerParentBackingField;
            private set => SetProperty(ref m_scalerParentBackingField, value, "ScalerParent");
        }

        // PROPERTIES BACKING FIELDS
        private bool m_pickUpAndStorageBackingField;
        private int2 m_targetTilePositionBackingField;
        private CollectNpcAnimController m_existingAnimControllerBackingField;
        private bool m_blockedFromDroppingBackingField;
        private bool m_npcFinishedStorageAnimation;
        private bool m_isWalkingBackingField;
        private Vector2 m_directionBackingField;
        private float m_earliestWalkTimeBackingField;
        private bool m_shouldWaveBackingField;
        private string m_uniqueNpcIdBackingField;
        private Vector2 m_placematLocalPositionBackingField;
        private string m_npcTypeBackingField;
        private bool m_isPickedUpBackingField;
        private RectTransform m_scalerParentBackingField;
        private bool m_triggerDestroyBackingField;
        private Action<CoinBag> m_requestSpawnCoinBagAsyncBackingField;

        private IPlacematModel m_placematModel;

        [JetBrains.Annotations.PublicAPI]
        public PlacematNpcViewModel(string uniqueNpcId, string npcTypeId, IPlacematModel placematModel, RectTransform scalerParent, bool pickUpAndStorageAllowed, CollectNpcAnimController animController = null)
        {
            ExistingAnimController = animController;
            NpcTypeId = npcTypeId;
            UniqueNpcId = uniqueNpcId;
            ScalerParent = scalerParent;
            PickUpAndStorageEnabled = pickUpAndStorageAllowed;
            m_placematModel = placematModel;
        }
    }
}
