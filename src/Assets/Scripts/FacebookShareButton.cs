/*
 * Shows a connect-or-share button whose label, layout and gift icon follow the login state, and
 * grants a one-time coin reward on a successful login. OnEnable hides the button for players whose
 * age is unset or under thirteen, or who are already logged in; otherwise it reads the reward
 * amount and subscribes to the four login events. Those event handlers switch the button between
 * its fresh, connecting and logged-in setups.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Lannodex;
using QuameVio.Social;
using UnityEngine.SceneManagement;

public class FacebookShareButton : MonoBehaviour
{
    private LannodexSaveService SaveService { get { return LannodexSaveService.Instance; } }

    [SerializeField]
    private Text m_buttonText;

    [SerializeField]
    private Image m_giftIcon;

    /// <summary>
    /// Read in OnEnable, which Unity runs before Start, so SetUpButtonForFreshLogin sees the
    /// configured value on the first frame.
    /// </summary>
    private int loginReward;

	private void Start()
    {
        if (FbService.instance.IsLoggedIn)
        {
            SetUpButtonForAlreadyLoggedIn();
        }
        else
        {
            SetUpButtonForFreshLogin();
        }
    }
    protected void OnEnable()
    {
        if(CoppaCompliance.ageSet == false || CoppaCompliance.underThirteen == true || FbService.instance.IsLoggedIn == true)
        {
            if(gameObject.activeSelf == true)
            {
                gameObject.SetActive(false);
                return;
            }
        }
        loginReward = GameConstants.GetInt("FACEBOOK_CONNECT_REWARD2");
        FbService.instance.LoginStartedEvent += HandleLoginStarted;
        FbService.instance.LoginSuccessEvent += HandleLoginSuccess;
        FbService.instance.LoginCancelledEvent += HandleLoginCancelled;
        FbService.instance.LoginFailedEvent += HandleLoginFailed;
    }

    protected void OnDisable()
    {
        // Mirrors the age checks in OnEnable, so unsubscribing is skipped exactly where
        // subscribing was never reached for age reasons.
        if(CoppaCompliance.ageSet == false || CoppaCompliance.underThirteen == true)
        {
            return;
        }
        FbService.instance.LoginStartedEvent -= HandleLoginStarted;
        FbService.instance.LoginSuccessEvent -= HandleLoginSuccess;
        FbService.instance.LoginCancelledEvent -= HandleLoginCancelled;
        FbService.instance.LoginFailedEvent -= HandleLoginFailed;
    }

    private void SetUpButtonForFreshLogin()
    {
        m_buttonText.text = QuameVio.Frameworks.Localization.Localization.GetText("Connect");
        m_buttonText.transform.localPosition = new Vector3(7f, 4.9f, 0f);
        // The gift icon appears only for players with no stored id and a positive reward;
        // otherwise the text moves to x=88 to fill the icon's space.
        if (string.IsNullOrEmpty(SaveService.playerData.facebookId) && loginReward > 0)
        {
            m_giftIcon.enabled = true;
            // Pulses the icon with a 1.2x scale that ping-pongs every second for as long as it
            // stays active.
            iTween.ScaleBy(m_giftIcon.gameObject, iTween.Hash("amount", new Vector3(1.2f, 1.2f, 1.2f), "time", 1, "easetype", iTween.EaseType.easeInBack, "looptype", iTween.LoopType.pingPong, "onupdatetarget", gameObject));
        }
        else
        {
            m_giftIcon.enabled = false;
            m_buttonText.transform.localPosition = new Vector3(88f, 4.9f, 0f);
        }
    }

    private void SetUpButtonForAlreadyLoggedIn()
    {
        m_buttonText.text = QuameVio.Frameworks.Localization.Localization.GetText("Share");
        m_buttonText.transform.localPosition = new Vector3(88f, 4.9f, 0f);
        m_giftIcon.enabled = false;
    }

    private void SetUpButtonForConnectingInProgress()
    {
        m_buttonText.text = QuameVio.Frameworks.Localization.Localization.GetText("FacebookConnecting");
    }

    private void HandleLoginStarted()
    {
        SetUpButtonForConnectingInProgress();
    }

    private void HandleLoginCancelled()
    {
        SetUpButtonForFreshLogin();
    }

    private void HandleLoginFailed(string obj)
    {
        SetUpButtonForFreshLogin();
    }

    private void HandleLoginSuccess()
    {
        SetUpButtonForAlreadyLoggedIn();
        // Giving reward
        if(SceneManager.GetActiveScene().name != "LannodexTitle" && loginReward > 0)
        {
            if((SaveService.playerData.earnedFacebookIncent == false))
            {
                // The flag is set and saved before coins are granted, so a later login success
                // finds it true and pays nothing, e.g. a reward of 50 sends "grantCoins-50" once.
                SaveService.playerData.earnedFacebookIncent = true;
                SaveService.Save(true);
                Sony.Deeplinks.Process(string.Format("grantCoins-{0}", loginReward));
            }
        }
    }
}
