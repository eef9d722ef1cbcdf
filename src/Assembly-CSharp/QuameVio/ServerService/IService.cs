// Marks a class as one of the game's services (download manager, Facebook service), as BaseServiceLoader keeps them.
namespace QuameVio.ServerService
{
    public interface IService
    {
    }
}
