// Stand-in for the NativeShare plugin (global class NativeShare): there is no share sheet; the share is printed.
public class NativeShare
{
    public static void Share(string body, string filePath = null, string url = null, string subject = "")
    {
        StandIn.Host.WriteLog("[NativeShare] " + subject + ": " + body + " " + url + (filePath != null ? " (image " + filePath + ")" : string.Empty));
    }
}
