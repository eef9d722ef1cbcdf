/*
 * Loads one of three boss prefabs from Resources asynchronously, instantiates it under this object
 * and hands the new BossAnimationController to the caller's callback. A single flag allows only
 * one load at a time, and every exit after a started load clears it again. The callback receives
 * either the new controller or null on failure.
 */
using System.Collections;
using UnityEngine;

public class BossAnimationLoader : MonoBehaviour
{
    public enum Boss
    {
        Gargamel,
        Azrael,
        Monty
    }

    [SerializeField]
    private string m_gargamelResourcesPath = "BossAnims/Gargamel";

    [SerializeField]
    private string m_azraelResourcesPath = "BossAnims/Azrael";

    [SerializeField]
    private string m_montyResourcesPath = "BossAnims/Monty";

    /// <summary>
    /// Set for the whole of a load; a call made while it is set gets a null callback at once and
    /// leaves the running load alone. It is cleared only after the success callback returns, so a
    /// load requested from inside that callback is refused.
    /// </summary>
    private bool m_currentlyLoading;
    private BossAnimationController m_bossAnimationController;

    public BossAnimationController bossAnim { get { return m_bossAnimationController; } }

    public void LoadBossAnimation(System.Action<BossAnimationController> finishedCallback, Boss bossType)
    {
        StartCoroutine(LoadBossAnimationRoutine(finishedCallback, bossType));
    }

    IEnumerator LoadBossAnimationRoutine(System.Action<BossAnimationController> finishedCallback, Boss bossType)
    {
        if (m_currentlyLoading)
        {
            LogIt.Error("BossAnimationLoader", "LoadGargamelAnimationRoutine is already running");
            if (finishedCallback != null)
            {
                finishedCallback(null);
            }

            yield break;
        }

        m_currentlyLoading = true;

        ResourceRequest animLoadingRequest = new ResourceRequest();

        // Any value other than Azrael or Monty falls back to the Gargamel path.
        if (bossType == Boss.Azrael)
        {
            animLoadingRequest = Resources.LoadAsync<BossAnimationController>(m_azraelResourcesPath);
        }
        else if (bossType == Boss.Monty)
        {
            animLoadingRequest = Resources.LoadAsync<BossAnimationController>(m_montyResourcesPath);
        }
        else
        {
            animLoadingRequest = Resources.LoadAsync<BossAnimationController>(m_gargamelResourcesPath);
        }

        if (animLoadingRequest == null)
        {
            LogIt.Error("BossAnimationLoader", "Null animLoadingRequest");

            if (finishedCallback != null)
            {
                finishedCallback(null);
            }

            m_currentlyLoading = false;
            yield break;
        }

        yield return animLoadingRequest;

        var prefabFromResources = animLoadingRequest.asset as BossAnimationController;

        if (prefabFromResources == null)
        {
            LogIt.Error("BossAnimationLoader", "Null prefabFromResources");

            if (finishedCallback != null)
            {
                finishedCallback(null);
            }

            m_currentlyLoading = false;
            yield break;
        }

        // Each successful load adds a new child and replaces the stored reference; earlier
        // instances are not destroyed here.
        m_bossAnimationController = GameObject.Instantiate(prefabFromResources, transform);
        // Scale and position are reset so the boss sits at this object's origin at unit scale, and
        // its layer is set to this object's layer.
        m_bossAnimationController.transform.localScale = Vector3.one;
        m_bossAnimationController.transform.localPosition = Vector3.zero;

        m_bossAnimationController.gameObject.SetLayerForChildren(gameObject.layer, false);

        if (finishedCallback == null)
        {
            LogIt.Error(this, "null finishedCallback");
        }
        else
        {
            finishedCallback(m_bossAnimationController);
        }

        m_currentlyLoading = false;
        yield break;
    }
}
