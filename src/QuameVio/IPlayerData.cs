// A player's save data, as the save services keep it.
namespace QuameVio
{
    /// <summary>
    /// Read-only through this interface; nothing here can change the version.
    /// </summary>
    public interface IPlayerData
    {
        /// The save format's version, written with each save.
        string version { get; }
    }
}
