/*
 * Debug controller that cycles through the popup keys from the popup service. It shows the current
 * key in a label and opens that popup while closing the others. The left, right and toggle
 * buttons, or the arrow and space keys, drive the same handlers. All of them do nothing while the
 * service is transitioning.
 */
using QuameVio.BubbleShooter;
using QuameVio.Popups;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ExampleProject {
    public class PopupPlaygroundController : MonoBehaviour {
        [SerializeField] private Text activePopupLabel = null;
        [SerializeField] private Button leftButton = null;
        [SerializeField] private Button rightButton = null;
        [SerializeField] private Button toggleButton = null;

        private int currentIndex;
        private int previousIndex;
        /// <summary>
        /// Filled in Start. The handlers index it by currentIndex, which wrapping keeps within 0 to
        /// Length - 1.
        /// </summary>
        private string[] keys;

        IPopupService popupService => NewPopupService.Instance;

        private void Start() {
            currentIndex = 0;
            keys = popupService.GetKeys();
            activePopupLabel.text = keys[currentIndex];
        }

        private void OnEnable() {
            leftButton.onClick.AddListener(OnPreviousClicked);
            rightButton.onClick.AddListener(OnNextClicked);
            toggleButton.onClick.AddListener(OnToggleClicked);
        }

        private void OnDisable() {
            leftButton.onClick.RemoveListener(OnPreviousClicked);
            rightButton.onClick.RemoveListener(OnNextClicked);
            toggleButton.onClick.RemoveListener(OnToggleClicked);
        }

        private void OnPreviousClicked() {
            if (popupService.isTransitioning) {
                return;
            }

            if (keys == null) {
                return;
            }

            currentIndex--;

            if (currentIndex < 0) {
                // Wraps backwards: with five keys, index 0 becomes -1 and then 4.
                currentIndex = keys.Length - 1;
            }

            activePopupLabel.text = keys[currentIndex];

            // An open active popup is closed explicitly before OpenAndCloseOthers opens the newly
            // selected one.
            if (popupService.activePopup != null && popupService.activePopup.isOn) {
                popupService.ClosePopup(popupService.activePopup);
            }

            var popup = popupService.GetPopup<AnimatorPopup>(keys[currentIndex]);
            popupService.OpenAndCloseOthers(popup);
        }

        private void OnNextClicked() {
            if (popupService.isTransitioning) {
                return;
            }

            currentIndex++;
            // Wraps forwards: with five keys, index 4 becomes 5, and 5 % 5 gives 0.
            currentIndex %= keys.Length;

            activePopupLabel.text = keys[currentIndex];

            if (popupService.activePopup != null && popupService.activePopup.isOn) {
                popupService.ClosePopup(popupService.activePopup);
            }

            var popup = popupService.GetPopup<AnimatorPopup>(keys[currentIndex]);
            popupService.OpenAndCloseOthers(popup);
        }

        private void OnToggleClicked() {
            if (popupService.isTransitioning) {
                return;
            }

            var popup = popupService.GetPopup<AnimatorPopup>(keys[currentIndex]);

            // Opens or closes the popup at the current key without moving the selection.
            if (popup.isOn) {
                popupService.ClosePopup(popup);
            }
            else {
                popupService.OpenAndCloseOthers(popup);
            }
        }

        private void Update() {
            // Ignoring input during a transition stops key presses from issuing open or close
            // calls mid-animation.
            if (popupService.isTransitioning) {
                return;
            }

            if (Input.GetKeyDown(KeyCode.RightArrow)) {
                OnNextClicked();
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow)) {
                OnPreviousClicked();
            }

            if (Input.GetKeyDown(KeyCode.Space)) {
                OnToggleClicked();
            }
            // L returns to the Title scene through the loading screen.
            if(Input.GetKeyDown(KeyCode.L))
                LoadingScreen.LoadLevel("Title");
        }
    }
}
