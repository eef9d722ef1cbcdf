/*
 * Connects six counter-attack editor panels to slots 0 to 5 of the BossCounterAttacks array in the
 * level editor's current level data. When the editor raises LoadEvent, the array is made to hold
 * six entries and each panel shows its slot. When a panel announces a change, its setting is
 * written back into its slot. A LannodexLevelEditor is expected on the same GameObject; it is
 * fetched in Awake, which Unity runs before OnEnable.
 */
using System;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    using UnityEngine;
    public class CounterAttackPresenter : MonoBehaviour
    {
        private LannodexLevelEditor m_levelEditor;

        [SerializeField]
        CounterAttackPlaceable m_counterAttackPlaceableZero;

        [SerializeField]
        CounterAttackPlaceable m_counterAttackPlaceableOne;

        [SerializeField]
        CounterAttackPlaceable m_counterAttackPlaceableTwo;

        [SerializeField]
        CounterAttackPlaceable m_counterAttackPlaceableThree;

        [SerializeField]
        CounterAttackPlaceable m_counterAttackPlaceableFour;

        [SerializeField]
        CounterAttackPlaceable m_counterAttackPlaceableFive;

        /// <summary>
        /// Sets both the array length and the number of panels, so changing it also needs matching
        /// panel fields and handlers.
        /// </summary>
        private const int maxCounterAttacks = 6;

        void Awake()
        {
            m_levelEditor = GetComponent<LannodexLevelEditor>();
        }

        void OnEnable()
        {
            m_counterAttackPlaceableZero.CounterAttackSettingChanged += HandleCounterAttackZero;
            m_counterAttackPlaceableOne.CounterAttackSettingChanged += HandleCounterAttackOne;
            m_counterAttackPlaceableTwo.CounterAttackSettingChanged += HandleCounterAttackTwo;
            m_counterAttackPlaceableThree.CounterAttackSettingChanged += HandleCounterAttackThree;
            m_counterAttackPlaceableFour.CounterAttackSettingChanged += HandleCounterAttackFour;
            m_counterAttackPlaceableFive.CounterAttackSettingChanged += HandleCounterAttackFive;
            m_levelEditor.LoadEvent += HandleLoadEvent;
        }

        /// <summary>
        /// Reads m_levelEditor.levelData rather than the event argument. A null array becomes a new
        /// array of six default entries. A shorter array, for example one of two, is copied into a
        /// new array of six, so slots 0 and 1 keep their values. A longer array is only reported,
        /// and its entries past index 5 are not shown.
        /// </summary>
        void HandleLoadEvent(ILevelData loadingData)
        {
            Debug.Log("Saw that level was loaded.");
            ILevelData levelData = m_levelEditor.levelData;
            if (levelData.LannodexData.BossCounterAttacks == null)
            {
                levelData.LannodexData.BossCounterAttacks = new CounterAttackSetting[CounterAttackPresenter.maxCounterAttacks];
            }
            else if (levelData.LannodexData.BossCounterAttacks.Length < CounterAttackPresenter.maxCounterAttacks)
            {
                var tmp = levelData.LannodexData.BossCounterAttacks;
                levelData.LannodexData.BossCounterAttacks = new CounterAttackSetting[CounterAttackPresenter.maxCounterAttacks];
                tmp.CopyTo(levelData.LannodexData.BossCounterAttacks, 0);
            }
            
            if (levelData.LannodexData.BossCounterAttacks.Length != CounterAttackPresenter.maxCounterAttacks)
            {
                Debug.LogError("Should have a maximum of " + CounterAttackPresenter.maxCounterAttacks + " boss counter attacks.");
            }
            // Display on a panel's toggle can announce a change, which SetLevelData writes back
            // into a slot of this same array.
            m_counterAttackPlaceableZero.Display(levelData.LannodexData.BossCounterAttacks[0]);
            m_counterAttackPlaceableOne.Display(levelData.LannodexData.BossCounterAttacks[1]);
            m_counterAttackPlaceableTwo.Display(levelData.LannodexData.BossCounterAttacks[2]);
            m_counterAttackPlaceableThree.Display(levelData.LannodexData.BossCounterAttacks[3]);
            m_counterAttackPlaceableFour.Display(levelData.LannodexData.BossCounterAttacks[4]);
            m_counterAttackPlaceableFive.Display(levelData.LannodexData.BossCounterAttacks[5]);
        }

        void OnDisable()
        {
            m_counterAttackPlaceableZero.CounterAttackSettingChanged -= HandleCounterAttackZero;
            m_counterAttackPlaceableOne.CounterAttackSettingChanged -= HandleCounterAttackOne;
            m_counterAttackPlaceableTwo.CounterAttackSettingChanged -= HandleCounterAttackTwo;
            m_counterAttackPlaceableThree.CounterAttackSettingChanged -= HandleCounterAttackThree;
            m_counterAttackPlaceableFour.CounterAttackSettingChanged -= HandleCounterAttackFour;
            m_counterAttackPlaceableFive.CounterAttackSettingChanged -= HandleCounterAttackFive;
            m_levelEditor.LoadEvent -= HandleLoadEvent;
        }

        /// <summary>
        /// Each handler binds one panel to a fixed slot index.
        /// </summary>
        void HandleCounterAttackFive(CounterAttackSetting obj)
        {
            SetLevelData(5, obj);
        }

        void HandleCounterAttackFour(CounterAttackSetting obj)
        {
            SetLevelData(4, obj);
        }

        void HandleCounterAttackThree(CounterAttackSetting obj)
        {
            SetLevelData(3, obj);
        }

        void HandleCounterAttackTwo(CounterAttackSetting obj)
        {
            SetLevelData(2, obj);
        }

        void HandleCounterAttackOne(CounterAttackSetting obj)
        {
            SetLevelData(1, obj);
        }

        void HandleCounterAttackZero(CounterAttackSetting obj)
        {
            SetLevelData(0, obj);
        }

        /// <summary>
        /// Replaces a null array but does not grow a short one. Indexes past the array's length
        /// therefore depend on HandleLoadEvent having already run for this level data; otherwise
        /// the assignment throws IndexOutOfRangeException.
        /// </summary>
        void SetLevelData(int index, CounterAttackSetting obj)
        {
            ILevelData levelData = m_levelEditor.levelData;
            if (levelData.LannodexData.BossCounterAttacks == null)
            {
                levelData.LannodexData.BossCounterAttacks = new CounterAttackSetting[CounterAttackPresenter.maxCounterAttacks];
            }
            levelData.LannodexData.BossCounterAttacks[index] = obj;
        }
    }
}
