using FullInspector;
using UnityEngine;
using LogItExtensions;
using QuameVio.Lannodex;

namespace QuameVio.MultiData {
    /// <summary>
    /// ### BaseSaveService and ILocalSaver
    /// The Save and Load structure is split into two classes, BaseSaveService and ILocalSaver. The BaseSaveService is
    /// responsible for telling the ILocalSaver when it should save or load. Base on the setup of the project, you can have
    /// the service load cloud saves or have the ILocalSaver load different files based on a cached user id found in the PlayerPrefs.
    /// <para>
    /// For example, without any editing the BaseSaveService loads a LocalSaver. The LocalSaver can only handle one
    /// set of data. In order to load a user, it checks to see if there is currently a cached userId. If the cache userId is empty, it
    /// will load the save file using the key "anonymousUser". If there is a userId in the cache, it will attempt to load the SaveData for that user.
    /// This allows the game to save and autoload anynomouse user data, as well as specific user accounts that can log in.
    /// </para>
    /// <para>
    /// Shipping with your game file in a streamingAssets folder is a way to create a default save for all new installs. Sometimes you want to
    /// give all users who play your game levels, or unlockables, etc. The LocalSaver will load any json file you have shipped with your game that is
    /// under "sourcePath + this.saveDataPath". this.saveDataPath is the relative path based on the value in ISaveData.
    /// </para>
    /// </summary>
    public abstract class BaseSaveService<T> : MonoBehaviour, ISaveService<T> where T : class, IPlayerData {
        /// <summary>
        /// ### Cached PlayerPrefs entry for the userId
        /// The userId entry.
        /// </summary>
        public const string currentUserIdKey = "currentUserId";
        /// <summary>
        /// ### Anonymous user id
        /// </summary>
        public const string anonymousUserId = "anonymousUser";
        public string userId { get; protected set; }
        public T playerData { get; protected set; }

        private ILocalSaver<T> m_localSaver;
        protected ILocalSaver<T> localSaver { get { return m_localSaver; } set { m_localSaver = value; } }

        protected virtual void Awake() {
            Init();
        }

        protected virtual ILocalSaver<T> GetLocalSaver() {
            return new LocalSaver<T>();
        }

        public virtual T GetNewSave() {
            return null;
        }

        /// <summary>
        /// ## Initialization
        /// This initializes the service. It loads the localSaver, finds the user account from the cache, and then attempts to load that data.
        /// If there is no data to load then it uses the GetNewSave function to create a new PlayerData to use.
        /// </summary>
        protected virtual void Init() {
            localSaver = GetLocalSaver();

            string loadedUserId = PlayerPrefs.GetString(currentUserIdKey, anonymousUserId);
            SetUser(loadedUserId);

            playerData = localSaver.Load(userId);

            if (playerData == null) {
                playerData = GetNewSave();
            }
        }

        /// <summary>
        /// ## Save method
        /// This method caches the current user account and, if using a LocalSaver, saves the file to the current user Id.
        /// If you are using a variant of loadable saver, you probably want to override this method to check if the user is logged in
        /// or if there is progress that needs to be save from where the user is currently.
        /// </summary>
        public virtual void Save(bool shouldSync = false) {
            PlayerPrefs.SetString(currentUserIdKey, userId);

            if (localSaver != null) {
                localSaver.Save(userId, playerData);
            }
        }

        /// <summary>
        /// ## Set user accounts
        /// This method sets the user options. If the new userId has no SaveData, then it makes a new one
        /// otherwise it will load that saved data.
        /// </summary>
        /// <param name="newUserId">New user identifier.</param>
        public virtual void SetUser(string newUserId) {
            if (userId == newUserId) {
                return;
            }

            if (localSaver.HasSaveData(newUserId)) {
                playerData = localSaver.Load(newUserId);

                if (playerData == null) {
                    playerData = GetNewSave();
                }
            } else if (userId != anonymousUserId) {
                playerData = GetNewSave();
            }

            userId = newUserId;
        }
    }
}
