// Where a CDN file stands in the download manager.
namespace QuameVio.ServerService
{
    public enum FileStateEnum
    {
        NotQueued,
        Queued,
        Processing,
        Downloading,
        SavingLocally,
        Ready,
        UnverifiedLocal
    }
}
