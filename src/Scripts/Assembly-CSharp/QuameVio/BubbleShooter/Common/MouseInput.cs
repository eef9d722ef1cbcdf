/*
 * Reads mouse or first-touch input and turns it into a world-space point plus held and released
 * flags. When `Input.mousePresent` is true the mouse takes priority, and when there is no main
 * camera every output stays at zero or false.
 */
namespace QuameVio.BubbleShooter
{
    using UnityEngine;

    public static class MouseInput
    {
        #region Public Methods

        /// <summary>
        /// `touchCount` is reported even when the mouse branch supplied the position.
        /// </summary>
        public static void GetMouse(out Vector3 mouseInWorldSpace, out bool mouseUp, out bool mouseDown, out int touchCount)
        {
            GetMouse(out mouseInWorldSpace, out mouseUp, out mouseDown);
            touchCount = Input.touchCount;
        }

        public static void GetMouse(out Vector3 mouseInWorldSpace, out bool mouseUp, out bool mouseDown)
        {
            mouseInWorldSpace = Vector3.zero;
            mouseUp = mouseDown = false;
            if (Camera.main)
            {
                if (Input.mousePresent)
                {
                    mouseInWorldSpace = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    // `mouseDown` means "button held", not "pressed this frame".
                    mouseDown = Input.GetMouseButton(0);
                    mouseUp = Input.GetMouseButtonUp(0);
                }
                else if (Input.touchCount > 0)
                {
                    Touch touch = Input.GetTouch(0);
                    mouseInWorldSpace = Camera.main.ScreenToWorldPoint(touch.position);
                    // A touch counts as held until its phase is Ended or Canceled. Only Ended
                    // reports a release, so a canceled touch reports neither.
                    mouseDown = Input.touchCount > 0 && touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
                    mouseUp = Input.touchCount > 0 && (touch.phase == TouchPhase.Ended);
                }
            }
        }

        public static bool GetMouseDown()
        {
            Vector3 mousePos;
            bool mouseUp, mouseDown;
            GetMouse(out mousePos, out mouseUp, out mouseDown);
            return mouseDown;
        }

        public static bool GetMouseUp()
        {
            Vector3 mousePos;
            bool mouseUp, mouseDown;
            GetMouse(out mousePos, out mouseUp, out mouseDown);
            return mouseUp;
        }

        #endregion
    }
}
