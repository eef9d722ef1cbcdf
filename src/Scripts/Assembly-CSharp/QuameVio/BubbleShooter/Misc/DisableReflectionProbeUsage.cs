/*
 * Waits four end-of-frame steps, then turns off reflection-probe usage on every active renderer
 * found in the scene at that moment. Renderers created later keep their own setting.
 */
namespace QuameVio.BubbleShooter
{
    using System.Collections;

    using UnityEngine;

    public class DisableReflectionProbeUsage : MonoBehaviour
    {
        #region Methods

        private IEnumerator Start()
        {
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            Renderer[] renderers = FindObjectsOfType<Renderer>();
            foreach (Renderer r in renderers)
            {
                r.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            }
        }
        #endregion
    }
}
