/*
 * Debug view that logs each FbService event as text in a UI Text and can start a login. fbService
 * is captured in Awake, which Unity runs before OnEnable, so it is set before the handlers are
 * subscribed. Handlers are attached while the component is enabled and removed in OnDisable.
 */
using UnityEngine;
using QuameVio.Social;
using UnityEngine.UI;

public class FacebookTester : MonoBehaviour
{
    [SerializeField]
    private Text m_fbLog;

    private IFacebookService fbService;

    private void Awake()
    {
        fbService = FbService.instance;
    }

    public void DoLogin()
    {
        // Passes an empty permission list, so no extra permissions are requested.
        fbService.Login(new string[] { });
    }

    private void OnEnable()
    {
        fbService.FacebookHideUnityEvent += HandleFacebookHideUnityEvent;
        fbService.FacebookInitDoneEvent += HandleFacebookInitDoneEvent;
        fbService.FriendsListUpdated += HandleFriendsListUpdated;
        fbService.LoginCancelledEvent += HandleLoginCancelledEvent;
        fbService.LoginFailedEvent += HandleLoginFailedEvent;
        fbService.LoginStartedEvent += HandleLoginStartedEvent;
        fbService.LoginSuccessEvent += HandleLoginSuccessEvent;
    }

    private void HandleLoginSuccessEvent()
    {
        m_fbLog.text += "Login Success!\n";
    }

    private void HandleLoginStartedEvent()
    {
        m_fbLog.text += "Login started.\n";
    }

    private void HandleLoginFailedEvent(string obj)
    {
        m_fbLog.text += "Login failed. " + obj + " \n";
    }

    private void HandleLoginCancelledEvent()
    {
        // This entry and the friends, init and hide entries add no newline, so the next entry
        // continues on the same line.
        m_fbLog.text += "Login cancelled.";
    }

    private void HandleFriendsListUpdated()
    {
        m_fbLog.text += "Friend list updated.";
    }

    private void HandleFacebookInitDoneEvent()
    {
        m_fbLog.text += "Fb Init done.";
    }

    private void HandleFacebookHideUnityEvent(bool obj)
    {
        m_fbLog.text += "Facebook Hide Unity (" + obj + ").";
    }

    private void OnDisable()
    {
        fbService.FacebookHideUnityEvent -= HandleFacebookHideUnityEvent;
        fbService.FacebookInitDoneEvent -= HandleFacebookInitDoneEvent;
        fbService.FriendsListUpdated -= HandleFriendsListUpdated;
        fbService.LoginCancelledEvent -= HandleLoginCancelledEvent;
        fbService.LoginFailedEvent -= HandleLoginFailedEvent;
        fbService.LoginStartedEvent -= HandleLoginStartedEvent;
        fbService.LoginSuccessEvent -= HandleLoginSuccessEvent;
    }
}
