namespace Sony
{
    // Where the in-app message request stands (IAM.InAppMessageStatus).
    public enum IAMState
    {
        UNKNOWN,
        IDLE,
        CHECKING,
        DISPLAYED
    }
}
