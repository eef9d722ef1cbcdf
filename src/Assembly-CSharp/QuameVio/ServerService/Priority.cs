// How urgently a CDN file is wanted: the download queue serves higher values first.
namespace QuameVio.ServerService
{
    public enum Priority
    {
        Low = 0,
        Normal = 1,
        High = 2
    }
}
