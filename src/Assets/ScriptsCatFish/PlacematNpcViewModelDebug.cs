/*
 * Copies the view model of a PlacematNpcView on the same GameObject into serialized fields every
 * frame, so its state can be watched in the Unity Inspector. Editing these fields has no effect,
 * since the next Update overwrites them.
 */
using UnityEngine;

namespace QuameVio.Lannodex
{
    public class PlacematNpcViewModelDebug : MonoBehaviour
    {
        // EXPOSED FIELDS
        [SerializeField] string m_npcTypeId;
        [SerializeField] string m_uniqueNpcId;
        [SerializeField] bool m_pickUpAndStorageAllowed;
        [SerializeField] bool m_blockedFromDropped;
        [SerializeField] bool m_npcFinishedStorageAnimation;
        [SerializeField] bool m_isWalking;
        [SerializeField] Vector2 m_direction;
        [SerializeField] float m_earliestWalkTime;
        /// <summary>
        /// Holds the current Time.time so it can be compared with m_earliestWalkTime, which
        /// IsPickedUp sets to between 1 and 5 seconds after a drop.
        /// </summary>
        [SerializeField] float m_timeTime;
        [SerializeField] bool m_shouldWave;
        [SerializeField] Vector2 m_placematPosition;
        [SerializeField] bool m_isPickedUp;
        [SerializeField] bool m_triggerDestroy;

        // PRIVATE METHODS
        void Awake()
        {
            // If no PlacematNpcView is on this object, m_view stays null and Update does nothing.
            m_view = GetComponent<PlacematNpcView>();
        }

        void Update()
        {
            if (m_view == null)
            {
                return;
            }

            IPlacematNpcViewModel vm = m_view.DebugViewModel;
            // Until the view has a view model, the fields keep their last copied values.
            if (vm == null)
            {
                return;
            }

            m_npcTypeId = vm.NpcTypeId;
            m_uniqueNpcId = vm.UniqueNpcId;
            m_pickUpAndStorageAllowed = vm.PickUpAndStorageEnabled;
            m_blockedFromDropped = vm.BlockedFromDropping;
            m_npcFinishedStorageAnimation = vm.NpcFinishedStorageAnimation;
            m_isWalking = vm.IsWalking;
            m_direction = vm.Direction;
            m_earliestWalkTime = vm.EarliestWalkTime;
            m_timeTime = Time.time;
            m_shouldWave = vm.ShouldWave;
            m_placematPosition = vm.PlacematLocalPosition;
            m_isPickedUp = vm.IsPickedUp;
            m_triggerDestroy = vm.TriggerDestroy;
        }

        PlacematNpcView m_view;
    }
}
