/*
 * Drives a Facebook connect button whose label follows FbService's state, and reports connect
 * results. OnEnable hides the object when age is unset or under thirteen. Otherwise it subscribes
 * to the click and FbService events, and InitializeButton picks the initializing, logged-out or
 * logged-in label. Login start shows connecting text. Success, failure and cancel set the label
 * and log a "facebookConnected" analytics event. On success it asks the Graph API for the user's
 * email; a plausible one is sent with user ID and app version through an SPTNGPII component.
 */
using System.Collections.Generic;
using Facebook.Unity;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
public class FacebookButton : MonoBehaviour
{
    [SerializeField] private string placementName;
    [SerializeField] GameObject m_giftGameObject;

    /// <summary>
    /// Localization keys for the four label states.
    /// </summary>
    const string disconnectKey = "Log Out";
    const string connectKey = "Connect";
    const string initKey = "FacebookInitializing";
    const string connectingKey = "FacebookConnecting";

    bool m_loadedNewScene = false;

    UnityEngine.UI.Button m_button;
    public Text m_buttonText;

    /// <summary>
    /// Read from GameConstants on every access; any nonzero value marks the connect as incentivized
    /// in analytics.
    /// </summary>
    public int loginReward
    {
        get
        {
            return GameConstants.GetInt("FACEBOOK_CONNECT_REWARD2");
        }
    }

    [SerializeField]
    private string collectionSceneName = "Collection";

    private QuameVio.Lannodex.LannodexSaveService SaveService
    {
        get
        {
            return QuameVio.Lannodex.LannodexSaveService.Instance;
        }
    }

    void Awake()
    {
        // Awake runs before OnEnable, which needs m_button to be set. The label is the first Text
        // found on this object or its children.
        m_button = gameObject.GetComponent<UnityEngine.UI.Button>();
        m_buttonText = gameObject.GetComponentInChildren<UnityEngine.UI.Text>();
    }

    /// <summary>
    /// Picks the label from the service's current state. Runs on enable and again after a cancelled
    /// or failed login. An uninitialized service also gets InitService called through
    /// SetUpButtonForInitializing.
    /// </summary>
    void InitializeButton()
    {
        if(!FbService.instance.IsInitialized) {
            SetUpButtonForInitializing();
        } else if (FbService.instance.IsLoggedIn) {
            SetUpButtonForAlreadyLoggedIn();
        } else {
            SetUpButtonForFreshLogin();
        }
        // Any nonzero FB_NATIVE_LOGIN_OVERRIDE turns the override on.
        FbService.IosNativeLoginOverride = GameConstants.GetInt("FB_NATIVE_LOGIN_OVERRIDE") == 0 ? false : true;
    }

    private void OnEnable()
    {
        if (!CoppaCompliance.ageSet || CoppaCompliance.underThirteen)
        {
            // Deactivating here triggers OnDisable, which returns early under the same check, so
            // it never removes handlers that were never added.
            if (this.gameObject.activeSelf) { this.gameObject.SetActive(false); return; }
        }

        m_button.onClick.AddListener(HandleOnClick);
        FbService.instance.LoginStartedEvent += HandleLoginStarted;
        FbService.instance.LoginSuccessEvent += HandleLoginSuccess;
        FbService.instance.LoginFailedEvent += HandleLoginFailed;
        FbService.instance.LoginCancelledEvent += HandleLoginCancelled;
        FbService.instance.LogoutEvent += HandleLogout;
        // When init has already finished, the handler runs now instead of waiting for
        // FacebookInitDoneEvent.
        if (FbService.instance.IsInitialized) { HandleFacebookInitDoneEvent(); }
        else { FbService.instance.FacebookInitDoneEvent += HandleFacebookInitDoneEvent; }
        InitializeButton();
    }

    private void OnDisable()
    {
        // Mirrors the OnEnable check, so an object that skipped subscribing also skips
        // unsubscribing.
        if (!CoppaCompliance.ageSet || CoppaCompliance.underThirteen)
        { return; }

        m_button.onClick.RemoveListener(HandleOnClick);
        FbService.instance.LoginStartedEvent -= HandleLoginStarted;
        FbService.instance.LoginSuccessEvent -= HandleLoginSuccess;
        FbService.instance.LoginFailedEvent -= HandleLoginFailed;
        FbService.instance.LoginCancelledEvent -= HandleLoginCancelled;
        // Removing a handler that was never added leaves the event unchanged, so this is harmless
        // when init had already finished on enable.
        FbService.instance.FacebookInitDoneEvent -= HandleFacebookInitDoneEvent;
        FbService.instance.LogoutEvent -= HandleLogout;
    }

    protected void SetUpButtonForInitializing() {
        m_buttonText.text = Localization.GetText(initKey); //put in disconnected state briefly so we don't see flicker when we sign in.
        FbService.instance.InitService();  //Need to init FB before we handle login state because we always go through this path for both signed in and signed out users
    }

    public void SetUpButtonForFreshLogin() {
        m_buttonText.text = Localization.GetText(connectKey);
        if (m_giftGameObject != null)
        {
            // The gift shows only while the Facebook incentive has not been earned.
            m_giftGameObject.SetActive(!LannodexSaveService.Instance.playerData.earnedFacebookIncent);
        }
    }

    public void SetUpButtonForAlreadyLoggedIn()
    {
        m_buttonText.text = Localization.GetText(disconnectKey);
        if (m_giftGameObject != null)
        {
            m_giftGameObject.SetActive(false);
        }
    }

    public void SetUpButtonForConnectingInProgress()
    {
        m_buttonText.text = Localization.GetText(connectingKey);
    }

    /// <summary>
    /// Reached either directly from OnEnable or from FacebookInitDoneEvent. Sets the label from the
    /// login state, then reapplies the native login override.
    /// </summary>
    private void HandleFacebookInitDoneEvent()
    {
        if (FbService.instance.IsLoggedIn) { SetUpButtonForAlreadyLoggedIn(); }
        else { SetUpButtonForFreshLogin(); }
        OnInitDone();
    }

    protected virtual void OnInitDone() {
        FbService.IosNativeLoginOverride = GameConstants.GetInt("FB_NATIVE_LOGIN_OVERRIDE") == 0 ? false : true;
    }

    void HandleLogout()
    {
        SetUpButtonForFreshLogin();
    }

    void HandleLoginSuccess()
    {
        SetUpButtonForAlreadyLoggedIn();
        LogFacebookConnectedEvent(true);
    }

    void HandleLoginStarted()
    {
        SetUpButtonForConnectingInProgress();
    }

    void HandleLoginCancelled()
    {
        InitializeButton();//restore our button to the connected or disconnected state
        LogFacebookConnectedEvent(false);
    }

    void HandleLoginFailed(string obj)
    {
        LogIt.Garth(this, "Received failed loging result: " + obj);
        InitializeButton();//restore our button to the connected or disconnected state
        LogFacebookConnectedEvent(false);
    }

    private void LogFacebookConnectedEvent(bool success)
    {
        Dictionary<string, object> parameters = new Dictionary<string, object>();
        parameters.Add("placement", placementName);
        parameters.Add("success", success);
        if(QuameVio.Lannodex.LannodexSaveService.Instance != null && QuameVio.Lannodex.LannodexSaveService.Instance.playerData != null)
        {
            // For example, highestLevelCompletedIndex 4 is reported as 6. The key is left out when
            // save data is missing.
            parameters.Add("levelNumber", QuameVio.Lannodex.LannodexSaveService.Instance.playerData.highestLevelCompletedIndex + 2);
        }
        parameters.Add("wasIncentivized", loginReward != 0);
        Sony.Analytics.Custom_Event("facebookConnected", parameters);

        if (success)
        {
            // The email request and IAM message happen only after a successful connect.
            AnnounceToSonyPii();
            Sony.IAM.Request("iam.social.facebookConnected");
        }
        else
        {
            LogIt.Log(Time.frameCount + " Failed to connect to Facebook.");
        }
    }

    private void AnnounceToSonyPii()
    {
        // Returns before any Graph request when age is unset or under thirteen.
        if(!CoppaCompliance.ageSet || CoppaCompliance.underThirteen)
        {
            LogIt.Error("FacebookButton", "Failing Coppa");
            return;
        }
        // Only logs; execution continues to the request.
        if (string.IsNullOrEmpty(FbService.instance.UserID))
        {
            LogIt.Error("FacebookButton", "null UserID");
        }
        LogIt.Log(Time.frameCount + " Attempting to get email for Sony PII with userId " + FbService.instance.UserID);
        // Requests only the email field; the reply arrives in HandleEmailCallback.
        FbService.instance.CallAPI("/" + FbService.instance.UserID + "?fields=email", HttpMethod.GET, HandleEmailCallback);
    }

    private void HandleEmailCallback(IGraphResult result)
    {
        LogIt.Log(Time.frameCount + " Got result from facebook for Sony PII.");
        object emailStringObject = null;
        // The email branch needs a result, a result dictionary and an "email" key.
        if(result != null
            && result.ResultDictionary != null
            && result.ResultDictionary.TryGetValue("email", out emailStringObject))
        {
            // The as cast gives null for a non-string value, so the next check rejects both
            // non-string and empty emails.
            string emailString = emailStringObject as string;
            if (string.IsNullOrEmpty(emailString))
            {
                LogIt.Error("FacebookButton", "Unable to cast emailStringObject to email");
                return;
            }
            // A minimal shape check: the string must contain at least one '@' and one '.'
            // anywhere.
            if (!emailString.Contains("@") || !emailString.Contains("."))
            {
                LogIt.Error("FacebookButton", "received email is missing @ or .");
                return;
            }
            // A new GameObject hosting the SPTNGPII component is created for each accepted email.
            var playerPii = new GameObject().AddComponent<SPTNGPII>();
            var userId = FbService.instance.UserID;
            playerPii.setPlayerId(userId);
            playerPii.setProductVersion(Application.version);
            playerPii.setEmail(emailString);
            LogIt.Log(Time.frameCount + " Got email " + emailString);
            // Age is checked again right before sending, this time requiring thirteenOrOver.
            if (CoppaCompliance.ageSet && CoppaCompliance.thirteenOrOver)
            {
                LogIt.Log(Time.frameCount + " Sending PII to sony.");
                playerPii.Send();
            }
        }
        else
        {
            // On failure it logs any Graph error and every returned key and value for diagnosis.
            if(result != null && !string.IsNullOrEmpty(result.Error))
            {
                LogIt.Error("FacebookButton", "Received " + result.Error);
            }
            if (result != null && result.ResultDictionary != null)
            {
                foreach(KeyValuePair<string, object> keyValuePair in result.ResultDictionary)
                {
                    LogIt.Log("Key " + keyValuePair.Key + ", Value: " + keyValuePair.Value);
                }
            }
            LogIt.Log(Time.frameCount + " Unable to find email in pii response.");
        }
    }

    private void HandleOnClick()
    {
        // Records only an analytics event named from the lowercased active scene. For example, a
        // scene "Collection" gives "collection_fbConnect".
        Sony.Analytics.Basic_Event(SceneManager.GetActiveScene().name.ToLower() + "_fbConnect");
    }
}
}
