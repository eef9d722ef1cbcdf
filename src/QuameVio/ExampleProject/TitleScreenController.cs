/*
 * Title screen that binds the play button to load the world map scene through the loading screen,
 * and clears leaderboard user preferences on start.
 */
using QuameVio.BubbleShooter;
using QuameVio.Frameworks;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ExampleProject {
    public class TitleScreenController : MonoBehaviour {
        [SerializeField] private Button playButton;
        [SerializeField] private string worldMapSceneName = "Worldmap";

        private void Start() {
            Bind();
            LeaderboardUserInfoData.ClearPrefForSceneChange();
            // Debug log of a 50-millisecond TimeSpan formatted by ToPrettyString.
            Debug.Log("TimespanTest " + (new System.TimeSpan(0, 0, 0,0,50)).ToPrettyString());
        }

        /// <summary>
        /// Unbinding on destroy pairs with the binding done in Start.
        /// </summary>
        private void OnDestroy() {
            Unbind();
        }

        private void Bind() {
            playButton.onClick.AddListener(GoToGameplay);
        }

        private void Unbind() {
            playButton.onClick.RemoveListener(GoToGameplay);
        }

        private void GoToGameplay() {
            LoadingScreen.LoadLevel(worldMapSceneName);
        }
    }
}
