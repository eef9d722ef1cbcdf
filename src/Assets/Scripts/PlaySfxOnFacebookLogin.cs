/*
 * Plays a sound effect on every Facebook login success. The clip is loaded from Resources on first
 * use and cached in a static field. If it cannot be loaded, an error is logged on each attempt
 * instead.
 */
using UnityEngine;
using QuameVio.Lannodex;

public class PlaySfxOnFacebookLogin : MonoBehaviour
{
    private const string SfxResourcesPath = "Lannodex_SFX_FacebookButton_Up";
    private static AudioClip _sLoginSuccessSfx;

    private void Start()
    {
        // The handler is static, so removing before adding keeps a single subscription across all
        // instances. It is never removed, so it stays after this object is destroyed.
        FbService.instance.LoginSuccessEvent -= PlayLoginSfx;
        FbService.instance.LoginSuccessEvent += PlayLoginSfx;
    }

    private static void PlayLoginSfx()
    {
        if (_sLoginSuccessSfx == null)
        {
            _sLoginSuccessSfx = Resources.Load<AudioClip>(SfxResourcesPath);
        }
        if (_sLoginSuccessSfx == null)
        {
            LogIt.Error("PlaySfxOnFacebookLogin", "Error loading sfx");
        }
        else
        {
            AudioManager.instance.PlaySoundEffect(_sLoginSuccessSfx);
        }
    }
}
