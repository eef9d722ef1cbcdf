using UnityEngine;

using System;
using System.Collections;

namespace Sony
{
    /// <summary>
    /// A false singleton class for holding utility scripts.
    /// </summary>
    public class SonyUtility : MonoBehaviour
    {
        static SonyUtility instance;

        public void Init()
        {
            if (instance != null)
            {
                return;
            }
          
            instance = this;
        }

        #region device size recognition ----------------------------------

        /// <summary>
        /// <para>Gets the length of the diagonal between the screen corners of current device using device's screen pixels/dpi.</para>
        /// </summary>
        /// <returns>
        /// <para>Returns length of diagonal.</para>
        /// </returns>
        public static float GetDeviceSize()
        {
            // get screen width, height pixels & dots per inch, and convert width & height to inches tho screen corners
            var widthInches = Screen.width / Screen.dpi;
            var heightInches = Screen.height / Screen.dpi;

            // get length of diagonal between screen corners in inches, which roughly translates to physical screen space an object will take up.
            var diagonalLength = Mathf.Sqrt(Mathf.Pow(widthInches,2) + Mathf.Pow(heightInches,2));

            return diagonalLength;
        }

        #endregion ----------------------------------

        #region async functionality ----------------------------------
        /// <summary>
        /// Delays by frames.
        /// </summary>
        /// <param name="numberOfFrames">Number of frames.</param>
        public static void DelayByFrames(int numberOfFrames, Action callback)
        {
            instance.StartCoroutine(instance.DelayByFramesCR(numberOfFrames, callback));
        }
        IEnumerator DelayByFramesCR(int numberOfFrames, Action callback)
        {
            for (int i = 0; i < numberOfFrames; i++)
            {
                yield return null;
            }
            
            callback();
        }

        /// <summary>
        /// Delays by seconds.
        /// </summary>
        /// <param name="seconds">Seconds.</param>
        public static void DelayBySeconds(float seconds, Action callback)
        {
            instance.StartCoroutine(instance.DelayBySecondsCR(seconds, callback));
        }
        IEnumerator DelayBySecondsCR(float seconds, Action callback)
        {
            yield return new WaitForSeconds(seconds);
            callback();
        }

        #endregion ----------------------------------
    }
}
