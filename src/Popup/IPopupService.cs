// The popup service: loads popups by key and opens/closes them in order.
using UnityEngine;

namespace QuameVio.Popups {
    public interface IPopupService {
        T GetPopup<T>(string popupKey) where T : class, IPopup;
        string[] GetKeys();

        void ClosePopup(IPopup popup);
        void OpenAndCloseOthers(IPopup popup);
        void OpenAndGoToFrontOfQueue(IPopup popup);
        void CloseAllPopups();

        IPopup activePopup { get; }
        bool isTransitioning { get; }
        Transform attachPoint { get; }
        bool LoadingIndicatorVisible { get; set; }
        Camera PopupupCamera { get; }
    }
}
