/*
 * Declares the Facebook sign-in contract: events for init, hiding Unity, login start, success,
 * cancel and failure, and friends-list updates, plus Login with requested permissions.
 */
using System;

namespace QuameVio.Social
{
    // The Facebook sign-in service (BaseFacebookService, FbService.instance).
    public interface IFacebookService
    {
        event Action FacebookInitDoneEvent;
        event Action<bool> FacebookHideUnityEvent;
        event Action LoginStartedEvent;
        event Action LoginSuccessEvent;
        event Action LoginCancelledEvent;
        event Action<string> LoginFailedEvent;
        event Action FriendsListUpdated;

        void Login(string[] permissions);
    }
}
