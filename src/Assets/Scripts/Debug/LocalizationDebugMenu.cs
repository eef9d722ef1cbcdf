/*
 * A debug menu component whose Show only switches a private flag on.
 */
using QuameVio.Frameworks.Localization;
using UnityEngine;

namespace QuameVio.Frameworks.Localization
{
    public class LocalizationDebugMenu : MonoBehaviour
    {
        private bool isOn;

        public void Show()
        {
            isOn = true;
        }
    }
}
