/*
 * Test harness that loads the Gargamel boss through a BossAnimationLoader on the same GameObject
 * and then calls a random boss method every two seconds. Awake finds the loader, Start requests
 * the load, and the callback starts the endless coroutine only when a controller arrives.
 */
using System.Collections;
using UnityEngine;

public class BossAnimationTestRunner : MonoBehaviour
{
    BossAnimationController bossAnim;
    BossAnimationLoader bossLoader;

    private void Awake()
    {
        bossLoader = GetComponent<BossAnimationLoader>();
        if(bossLoader == null)
        {
            Debug.LogError(Time.frameCount + " Awake cannot find bossLoader!");
        }
    }

    private void Start()
    {
        if (bossLoader == null)
        {
            Debug.LogError(Time.frameCount + " Awake cannot find bossLoader!");
        }
        else
        {
            // Load an animation
            bossLoader.LoadBossAnimation(HandleAnimLoaded, BossAnimationLoader.Boss.Gargamel);
        }
    }

    private void HandleAnimLoaded(BossAnimationController obj)
    {
        bossAnim = obj;

        if(bossAnim == null)
        {
            Debug.LogError(Time.frameCount + " HandleAnimLoaded got a null animation.");
        }
        else
        {
            // Start the coroutine 
            StartCoroutine(PlayRandomBossAnimationRoutine());
        }
    }

    IEnumerator PlayRandomBossAnimationRoutine()
    {
        // The loop never ends on its own; it runs for as long as this component's coroutines keep
        // running.
        while (true)
        {
            // Wait 2 seconds
            yield return new WaitForSeconds(2f);

            // Play a random boss animation
            PlayRandomBossAnimation();
        }
    }

    void PlayRandomBossAnimation()
    {
        if (bossAnim == null)
        {
            Debug.LogError(Time.frameCount + " HandleAnimLoaded got a null animation.");
        }
        else
        {
            // Random.Range with integer arguments excludes the upper bound, so the result is 0 to
            // 5 and each case maps to one of the six controller methods; case 3 replays Intro,
            // which starts its sound and renderer coroutines again.
            switch (UnityEngine.Random.Range(0, 6))
            {
                case 0:
                    bossAnim.Cast();
                    break;
                case 1:
                    bossAnim.Die();
                    break;
                case 2:
                    bossAnim.GetHit();
                    break;
                case 3:
                    bossAnim.Intro();
                    break;
                case 4:
                    bossAnim.LowHealth();
                    break;
                case 5:
                    bossAnim.RaiseBubbles();
                    break;
            }
        }
    }
}
