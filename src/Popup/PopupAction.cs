// What a queued popup command does.
namespace QuameVio.Popups {
    public enum PopupAction {
        Unknown = 0,
        Close,
        CloseAllReset,
        OpenAndCloseOthers,
        OpenAndPutOnTopOfStack
    }
}
