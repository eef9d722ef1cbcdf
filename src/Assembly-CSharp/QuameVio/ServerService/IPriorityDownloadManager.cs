// A download manager that takes queued requests, served by priority, and answers each through its callback.
namespace QuameVio.ServerService
{
    public interface IPriorityDownloadManager : IDownloadManager
    {
        void GetLocalPathAsync(DownloadRequest request);
    }
}
