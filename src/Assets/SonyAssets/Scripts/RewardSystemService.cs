/*
 * Creates one persistent instance from a Resources prefab before the first scene loads, and keeps
 * the static RewardSystem pointed at a reward database and a HeartService. Awake installs the
 * serialized database and hooks scene loads. Start may then replace the database with a downloaded
 * JSON file unless m_lockToLocal is set. Each later scene load looks up the heart service again.
 */
using System;
using System.IO;
using QuameVio.ExampleProject;
using QuameVio.ServerService;
using QuameVio.Lannodex;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class RewardSystemService : MonoBehaviour
{
    [SerializeField] private RewardDatabase m_rewardDatabase;
    private CollectionController m_collectionController;
    [SerializeField] private bool m_lockToLocal;

    private const string JSON_FILENAME = "RewardDatabaseVersioned.json";

    #region Singleton Instance

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void CreateInstance()
    {
        // A second run is only logged: a new instance is still created and overwrites Instance.
        if (Instance != null)
        {
            LogIt.Error(nameof(RewardSystemService), "CreateInstance is running twice!");
        }

        var prefab = Resources.Load<RewardSystemService>(nameof(RewardSystemService));
        if (prefab == null)
        {
            LogIt.Error(nameof(LannodexSaveService), "null prefab");
            return;
        }

        Instance = Instantiate(prefab);
        if (Instance == null)
        {
            LogIt.Error(nameof(RewardSystemService), "null Instance");
            return;
        }

        DontDestroyOnLoad(Instance.gameObject);
        LogIt.Log(nameof(RewardSystemService), "RewardSystemService Instance created.");
    }

    private static RewardSystemService Instance { get; set; }

    #endregion

    private LannodexSaveService saveService => LannodexSaveService.Instance;

    public void Awake()
    {
        RewardSystem.rewardDatabase = m_rewardDatabase;
        RewardSystem.heartService = FindObjectOfType<HeartService>();

        // Removing before adding keeps this handler from being registered twice.
        SceneManager.sceneLoaded -= SceneManagerOnSceneLoaded;
        SceneManager.sceneLoaded += SceneManagerOnSceneLoaded;
    }

    public void Start()
    {
        var manager = DownloadManager.Instance;
        var localpath = manager.GetLocalPath(JSON_FILENAME);
        // With no local path for the file, the serialized database from Awake stays in use.
        if (!string.IsNullOrEmpty(localpath))
        {
            LoadJSON(localpath);
        }
    }

    private void LoadJSON(string localPath)
    {
        // When locked to local, the downloaded file is ignored even if it exists.
        if (m_lockToLocal == false)
        {
            if (File.Exists(localPath))
            {
                try
                {
                    // If LoadFromJson throws, only the message is logged and RewardSystem keeps
                    // the database set in Awake.
                    m_rewardDatabase = ScriptableObject.CreateInstance<RewardDatabase>();
                    m_rewardDatabase.LoadFromJson(localPath);

                    if (m_rewardDatabase != null)
                    {
                        RewardSystem.rewardDatabase = m_rewardDatabase;
                    }
                }
                catch (Exception e)
                {
                    LogIt.Error(nameof(RewardSystemService), e.Message);
                }
            }
            else
            {
                LogIt.Error(nameof(RewardSystemService), "The file does not exist on the path.");
            }
        }
    }

    [ContextMenu("Clear Oneshot Collected List")]
    public void ClearOneshots()
    {
        // This also clears the unlocked NPC list, not only the one-time rewards.
        saveService.playerData.oneTimeRewardsCollected.Clear();
        saveService.playerData.unlockedNPCs.Clear();
    }

    private void SceneManagerOnSceneLoaded(Scene sceneObject, LoadSceneMode arg1)
    {
        // Scenes named EmptyScene are skipped. In other scenes, a missing HeartService leaves the
        // previous reference in place.
        if (sceneObject.name != "EmptyScene")
        {
            var findObjectOfType = FindObjectOfType<HeartService>();
            if (findObjectOfType != null)
            {
                RewardSystem.heartService = findObjectOfType;
            }
            else
            {
                LogIt.Error(this, "Not able to find heart service on this scene. Reward database wont update heart related rewards properly");
            }
        }
    }
}
