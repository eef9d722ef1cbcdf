// The game's access point to the CDN files: the PriorityDownloadManager created before the first scene loads.
namespace QuameVio.ServerService
{
    public static class DownloadManager
    {
        public static IPriorityDownloadManager Instance
        {
            get { return PriorityDownloadManager.Instance; }
        }
    }
}
