// Finds the local copy of a file downloaded from the CDN.
namespace QuameVio.ServerService
{
    public interface IDownloadManager
    {
        /// The local path of a downloaded file, or null when it is not on the device (yet).
        string GetLocalPath(string filenameWithExtension);
    }
}
