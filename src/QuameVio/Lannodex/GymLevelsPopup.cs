/*
 * Shows every gym level text asset as a button inside a popup and starts the chosen level in the
 * gameplay scene. Each time the intro starts, the assets are loaded from Resources and one item is
 * instantiated per asset under the grid. Each button's click passes its index back, and that index
 * is used to load and launch the level.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
    public class GymLevelsPopup : ClosePopup
    {
        #region Variables

        [SerializeField] private ContentSizeFitter m_contentSizeFitter;
        [SerializeField] private RectTransform m_gridParent;
        [SerializeField] private GameObject m_gymItem;

        private const string GYMLEVELSPATH = "";

        private TextAsset[] m_gymLevels;

        #endregion

        #region PopupLifeCycle

        protected override void OnIntroStart()
        {
            base.OnIntroStart();
            InitPopup();
        }

        #endregion

        #region Private Methods

        private void InitPopup()
        {
            m_gymLevels = Resources.LoadAll<TextAsset>("LevelData/GymLevels");
            for (int i = 0; i < m_gymLevels.Length; i++)
            {
                GameObject g = Instantiate(m_gymItem, Vector3.zero, Quaternion.identity, m_gridParent);
                g.transform.localPosition = Vector3.zero;
                // Copying the index gives each listener its own value; capturing i directly would
                // make every button use the loop's final value.
                int tempIndex = i;
                g.GetComponentInChildren<Text>().text = m_gymLevels[i].name;
                g.GetComponentInChildren<Button>().onClick.AddListener(() => { HandleGymButtonClick(tempIndex); });
            }

            // Turning the fitter off and on again makes it recompute the grid size for the new
            // children.
            if (m_contentSizeFitter)
            {
                m_contentSizeFitter.enabled = false;
                m_contentSizeFitter.enabled = true;
            }
        }

        private void HandleGymButtonClick(int index)
        {
            ILevelData level;
            // Nothing happens when the asset fails to load or yields a null level.
            if (LevelLoader.Instance.TryLoad(m_gymLevels[index], out level))
            {
                if (level != null)
                {
                    // The level configuration is written before PlayLevel starts the scene, and
                    // load-time tracking begins afterwards.
                    BaseGameInitializer.SetLevelConfiguration("levelIndex", 65);
                    BaseGameInitializer.SetLevelConfiguration("gymDataKey", level);
                    BaseGameInitializer.SetLevelConfiguration("isGymLevel", true);
                    BaseGameInitializer.PlayLevel("LannodexGameplay");
                    Sony.Analytics.BeginTrackLoadTime(LoadTimeTrackType.MINIMAP_GAME);
                }
            }
        }
        #endregion
    }
}
