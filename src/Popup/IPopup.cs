// A popup the popup service can open and close: its intro/outro events and state.
using System;
using UnityEngine;

namespace QuameVio.Popups {
    public interface IPopup {
        event Action<IPopup> IntroStartEvent;
        event Action<IPopup> IntroEndEvent;
        event Action<IPopup> OutroStartEvent;
        event Action<IPopup> OutroEndEvent;

        bool isOn { get; set; }
        bool isTransitioningIn { get; }
        bool isTransitioningOut { get; }
        bool gameObjectActive { get; set; }
        bool interactable { get; set; }
        GameObject gameObject { get; }

        void ClearListeners();
        void ResetPopup();
    }
}
