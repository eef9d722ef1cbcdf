// Reads and writes one user's player data on the device (see BaseSaveService).
namespace QuameVio.MultiData {
    public interface ILocalSaver<T> where T : class, IPlayerData {
        bool HasSaveData(string userId);
        T Load(string userId);
        void Save(string userId, T data);
    }
}
