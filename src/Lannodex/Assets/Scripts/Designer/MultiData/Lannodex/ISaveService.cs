// A service that owns the current user's player data and saves it.
namespace QuameVio.MultiData {
    public interface ISaveService<T> where T : class, IPlayerData {
        string userId { get; }
        T playerData { get; }

        void Save(bool shouldSync = false);
        void SetUser(string newUserId);
    }
}
