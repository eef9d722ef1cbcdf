/*
 * Fills a dropdown with the location IDs from LocationDatabase and keeps it in step with the
 * level's location. A user pick writes the chosen ID into the editor's level data. A level load,
 * announced by LoadEvent, writes the loaded ID (or the database default when empty) into the data
 * and selects it in the dropdown.
 */
namespace QuameVio.Lannodex
{
    using QuameVio.BubbleShooter;
    using UnityEngine;
    using UnityEngine.UI;

    public class LevelEditorLocationPicker : MonoBehaviour
    {
        [SerializeField]
        private Dropdown m_locationDropdown;
        [SerializeField]
        private LannodexLevelEditor m_levelEditor;

        /// <summary>
        /// Options are built once, in database order, before OnEnable adds the listeners.
        /// </summary>
        private void Awake()
        {
            this.m_locationDropdown.ClearOptions();
            var locationIds = LocationDatabase.instance.GetLocationIdList();
            m_locationDropdown.AddOptions(locationIds);
        }

        private void OnEnable()
        {
            m_levelEditor.LoadEvent += HandleLevelEditorLoad;
            m_locationDropdown.onValueChanged.AddListener(HandleLocationDropdownValueChanged);
        }

        private void OnDisable()
        {
            m_levelEditor.LoadEvent -= HandleLevelEditorLoad;
            m_locationDropdown.onValueChanged.RemoveListener(HandleLocationDropdownValueChanged);
        }

        private void HandleLocationDropdownValueChanged(int optionIndex)
        {
            var newLocationId = m_locationDropdown.options[optionIndex].text;
            var isValidLocationId = LocationDatabase.instance.IsValidLocationId(newLocationId);

            // An unknown ID is logged but still stored in the level data.
            if (!isValidLocationId)
            {
                Debug.LogError($"We should find {nameof(newLocationId)} {newLocationId} in m_locationDatabase.");
            }

            this.m_levelEditor.levelData.LannodexData.Location = newLocationId;
        }

        /// <summary>
        /// Setting the dropdown value can raise onValueChanged, which writes the same ID a second
        /// time.
        /// </summary>
        private void HandleLevelEditorLoad(ILevelData loading)
        {
            var loadingLocationId = GetLoadingLocationId(loading);
            this.m_levelEditor.levelData.LannodexData.Location = loadingLocationId;
            this.SetDropdownTo(loadingLocationId);
        }

        /// <summary>
        /// If no option has this text, the dropdown keeps its current selection while the level
        /// data already holds the new ID.
        /// </summary>
        private void SetDropdownTo(string locationId)
        {
            for (int i = 0; i < m_locationDropdown.options.Count; i++)
            {
                if (m_locationDropdown.options[i].text == locationId)
                {
                    m_locationDropdown.value = i;
                    break;
                }
            }
        }

        private string GetLoadingLocationId(ILevelData loading)
        {
            var loadedLannodexData = loading;

            var isLoadedLocationIdInvalid = string.IsNullOrEmpty(loadedLannodexData.LannodexData.Location);
            if (isLoadedLocationIdInvalid)
            {
                return LocationDatabase.instance.defaultLocationId;
            }

            return loadedLannodexData.LannodexData.Location;
        }
    }
}
