/*
 * Keeps a local cache of content files in step with a remote table of contents (TOC.json) and
 * downloads them one at a time in priority order. At startup, Awake loads the stored per-file
 * timestamps, seeds FileInfoDictionary from them, and starts a coroutine that fetches the manifest
 * every hour. Each manifest result rebuilds the static Toc, stamps every entry with a download URL
 * and server time, and queues it. It then moves legacy files, deletes files the manifest no longer
 * lists, and pumps the queue. ProcessDownloadQueue and DoDownload call each other, so each
 * finished download starts the next queued one, guarded by IsDownloading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuameVio.ServerService;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

//Assembly-CSharp
namespace QuameVio.ServerService
{
    /// <summary>
    /// Created by CreateInstance rather than placed in a scene. Its coroutines and callbacks run on
    /// Unity's main thread, so the dictionaries and queue are changed without locking.
    /// </summary>
    public class PriorityDownloadManager : MonoBehaviour, IDownloadManager, IPriorityDownloadManager, IService
    {
        /// <summary>
        /// Assigned by CreateInstance before the first scene loads and replaced if that method runs
        /// again.
        /// </summary>
        public static PriorityDownloadManager Instance;

        /// <summary>
        /// Persists the last server timestamp of each downloaded file across sessions, so a file
        /// can be judged current without downloading it again.
        /// </summary>
        private FileTimestamps FileTimestamps;
        /// <summary>
        /// Static and keyed by fileName. It is rebuilt from scratch on every successful manifest,
        /// so it only lists the files in the latest manifest.
        /// </summary>
        private static Dictionary<string, TocElement> Toc;
        /// <summary>
        /// Keyed by file name with extension. Every Set… call on an entry returns a value that is
        /// stored back here, so changes only take effect through the indexer assignment.
        /// </summary>
        protected Dictionary<string, FileInfo> FileInfoDictionary = new Dictionary<string, FileInfo>();
        /// <summary>
        /// Filled lazily by GetLocalStoragePath.
        /// </summary>
        protected string CachedLocalStoragePath;

        /// <summary>
        /// Pending requests. It is sorted by priority each time a download is started, and the head
        /// entry is removed when it begins.
        /// </summary>
        protected List<DownloadRequest> DownloadQueue = new List<DownloadRequest>();

        /// <summary>
        /// Picks the environment variable when it is set, otherwise maps Application.identifier to
        /// a content root. Every unknown identifier yields null, and GetUrlsFromCdnCoroutine treats
        /// null as the signal to stop fetching.
        /// </summary>
        private string serverUri
        {
            get
            {
                // the CDN's address is a setting: the start points it at the CDN replacement on this machine
                if (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("LANNODEX_CDN_URL"))) return Environment.GetEnvironmentVariable("LANNODEX_CDN_URL");
                string applicationId = Application.identifier;

                if (applicationId != null)
                {
                    switch (applicationId)
                    {
                        case "com.tictocgames.lannodex":
                        case "com.telbetra.smurfslostvillage":
                            {
                                return "https://cdn.gamecontent.example/games/lannodex/en-us/content/prod/";
                            }
                        case "com.tictocgames.emojipop":
                        case "com.telbetra.emojigame":
                            {
                                return "https://cdn.gamecontent.example/games/emoji/en-us/content/prod/";
                            }
                        case "com.telbetra.WheelPop":
                        case "com.telbetra.WheelPopEnt":
                            {
                                return "https://cdn.gamecontent.example/games/wheelpop/en-us/content/prod/";
                            }
                        case "com.tictocgames.WheelPop":
                        case "com.telbetra.wofpuzzlepop":
                            {
                                return "http://cdn.gamecontent.example/games/wheelpop2/en-us/content/prod/";
                            }
                        // A recognised identifier that has no content root. It returns null like
                        // an unknown one but logs only a warning.
                        case "com.tictocgames.common":
                            {
                                LogIt.Warn(this, "No CDN available for com.tictocgames.common");
                                return null;
                            }
                    }
                }

                LogIt.Error(this, "Unrecognized bundle id. Returning a bad URI.");
                return null;
            }
        }

        /// <summary>
        /// Order matters here. The timestamps must be initialized before the dictionary is seeded
        /// from them, and both must be ready before the manifest callback runs CreateFileInfo and
        /// GetLocalFileInfo.
        /// </summary>
        private void Awake()
        {
            FileTimestamps = new FileTimestamps();
            FileTimestamps.Initialize();
            InitializeFileInfoDictionary();

            StartCoroutine(GetUrlsFromCdnCoroutine(OnManifestDownloaded));
        }

        /// <summary>
        /// Seeds an entry for each file that has a stored timestamp. Until the manifest arrives,
        /// GetLocalPath can already serve those files if they exist on disk.
        /// </summary>
        private void InitializeFileInfoDictionary()
        {
            if (FileTimestamps == null)
            {
                LogIt.Error(this, "FileTimestamps should exist.");
                return;
            }

            List<string> filenames = FileTimestamps.GetFilenames();

            foreach (string filename in filenames)
            {
                DateTimeOffset timestamp = FileTimestamps.GetTimestamp(filename);
                // Starts as UnverifiedLocal with the stored timestamp and no download URL.
                // OnManifestDownloaded later adds the URL and server time; a later DoDownload
                // reloads size and client time from disk.
                FileInfo fileInfo = new FileInfo(filename, null, GenerateLocalPath(filename), FileStateEnum.UnverifiedLocal, timestamp, timestamp, -1, -1);
                FileInfoDictionary[filename] = fileInfo;
            }
        }

        /// <summary>
        /// Null or empty input logs and answers false instead of letting ContainsKey throw on a
        /// null key.
        /// </summary>
        public bool HasFileInfo(string filenameWithExtension)
        {
            if (string.IsNullOrEmpty(filenameWithExtension))
            {
                LogIt.Error(this, "Cannot check for FileInfo of a null or empty filename.");
                return false;
            }

            return FileInfoDictionary.ContainsKey(filenameWithExtension);
        }

        /// <summary>
        /// Returns null in three cases: the name is unknown, the entry is in a transient state
        /// (Processing, Downloading, SavingLocally, Queued, NotQueued), or the recorded path has no
        /// file. Only the last case logs, as a warning in the editor and an error on devices.
        /// </summary>
        public string GetLocalPath(string filenameWithExtension)
        {
            if (String.IsNullOrEmpty(filenameWithExtension))
            {
                LogIt.Error(this, "Cannot get the local path of a null or empty filename");
                return null;
            }

            // TryGetValue overwrites this value, so the initial construction has no effect on the
            // result.
            FileInfo fileInfo = new FileInfo();
            bool fileInfoFound = FileInfoDictionary.TryGetValue(filenameWithExtension, out fileInfo);

            if (fileInfoFound && (fileInfo.FileState == FileStateEnum.Ready || fileInfo.FileState == FileStateEnum.UnverifiedLocal))
            {
                // The state alone is not trusted. An UnverifiedLocal entry seeded from timestamps
                // may point at a file that was removed outside the app.
                bool localPathExists = File.Exists(fileInfo.LocalPath);

                if (localPathExists)
                {
                    return fileInfo.LocalPath;
                }

                string message = filenameWithExtension + " has not been downloaded to the local device.";
                if (Application.isEditor)
                {
                    LogIt.Warn(this, message);
                }
                else
                {
                    LogIt.Error(this, message);
                }
            }

            return null;
        }

        /// <summary>
        /// Never returns null from the dictionary path. A missing name yields the value TryGetValue
        /// writes on a miss, so callers cannot tell "not found" apart from a blank entry except
        /// through the log.
        /// </summary>
        public FileInfo GetFileInfo(string filenameWithExtension)
        {
            FileInfo fileInfo = new FileInfo();

            if (string.IsNullOrEmpty(filenameWithExtension))
            {
                LogIt.Error(this, "Cannot GetFileInfo of a null or empty filename.");
                return fileInfo;
            }

            bool isFound = FileInfoDictionary.TryGetValue(filenameWithExtension, out fileInfo);
            if (isFound)
            {
                return fileInfo;
            }

            LogIt.Error(this, "Cannot find FileInfo for " + filenameWithExtension);
            return fileInfo;
        }

        /// <summary>
        /// Set only while DoDownload works on a real entry. ProcessDownloadQueue reads it to allow
        /// at most one download coroutine started from the queue at a time.
        /// </summary>
        private Boolean IsDownloading { get; set; }

        /// <summary>
        /// Builds the path once per instance, giving a trailing-slash folder under
        /// persistentDataPath. GenerateLocalPath relies on that trailing slash when it appends a
        /// bare file name.
        /// </summary>
        private string GetLocalStoragePath()
        {
            if(CachedLocalStoragePath == null)
            {
                CachedLocalStoragePath = Application.persistentDataPath + "/Downloads/";
            }
            return CachedLocalStoragePath;
        }

        private string GenerateLocalPath(string filenameWithExtension)
        {
            return GetLocalStoragePath() + filenameWithExtension;
        }

        /// <summary>
        /// Loops forever, once per hour. Each pass fetches TOC.json, parses it, and reports
        /// (success, entries) to the callback. The loop ends only if serverUri is empty or a parsed
        /// response lacks TOC while no callback is registered.
        /// </summary>
        private IEnumerator GetUrlsFromCdnCoroutine(Action<bool, TocElement[]> callback)
        {
            while (true)
            {
                // Checked on every pass, because the environment variable is read each time the
                // property is used.
                if (String.IsNullOrEmpty(serverUri))
                {
                    LogIt.Error(this, "Missing serverUri. DownloadManager will not be downloading anything.");
                    yield break;
                }

                LogIt.Garth(this, "Using serverUri " + serverUri);
                const string file = "TOC.json";
                string contentUri = serverUri + file;

                // Uses the legacy WWW API. Yielding the request suspends the coroutine until the
                // response or error is complete.
                WWW request = new WWW(contentUri);
                yield return request;

                if (!String.IsNullOrEmpty(request.error))
                {
                    // The error is only logged when the device reports some network reachability,
                    // so offline play does not flood the log. The callback still gets the failure
                    // either way.
                    if (Application.internetReachability != NetworkReachability.NotReachable)
                    {
                        LogIt.Error(this, "Url: " + contentUri + " Failed to download CDN manifest. Error: " + request.error);
                    }
                    if (callback != null)
                    {
                        callback(false, null);
                    }
                    request.Dispose();
                }
                else if (String.IsNullOrEmpty(request.text))
                {
                    LogIt.Error(this, "ToC response error: response text is either empty or null.");
                    if (callback != null)
                    {
                        callback(false, null);
                    }
                    request.Dispose();
                }
                else
                {
                    // Yielding a frame here and after parsing spreads the JSON work over separate
                    // frames.
                    yield return null;

                    TocResponse response;
                    try
                    {
                        response = JsonUtility.FromJson<TocResponse>(request.text);
                        LogIt.Log(this, "CDN Toc Json:\n" + request.text);
                    }
                    catch (Exception exception)
                    {
                        LogIt.Error(this, "Unable to parse TOC json. Received " + exception + ": " + exception.Message);
                        // On a parse failure the empty response has a null TOC list, so control
                        // drops into the "does not contain TOC key" branch and reports failure.
                        response = new TocResponse();
                    }
                    yield return null;
                    List<TocElement> toc = response.TOC;

                    if (toc != null)
                    {
                        if (callback != null)
                        {
                            // ToArray hands the callback its own array, so OnManifestDownloaded
                            // never holds the parsed list.
                            callback(true, toc.ToArray());
                        }

                        request.Dispose();
                    }
                    else
                    {
                        if (callback != null)
                        {
                            LogIt.Error(this, "ToC response does not contain TOC key.");
                            request.Dispose();
                            callback(false, null);
                        }
                        else
                        {
                            LogIt.Error(this, "Callback not registered.");
                            yield break;
                        }
                    }
                }

                // Runs after success and failure alike, so a failed fetch is retried an hour
                // later, not sooner.
                yield return new WaitForSeconds(3600); // 3600 seconds = 1 hr
            }
        }

        /// <summary>
        /// Unity calls this once before the first scene loads. The manager therefore exists before
        /// any scene script can ask for files. DontDestroyOnLoad keeps it, and its coroutines,
        /// alive across scene changes.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void CreateInstance()
        {
            // An existing instance is only logged. A second GameObject is still created and
            // Instance points at the new one.
            if (Instance != null)
            {
                LogIt.Error("Priority", "Instance already exists");
            }
            GameObject managerObject = new GameObject("PriorityDownloadManager");
            Instance = managerObject.AddComponent<PriorityDownloadManager>();
            Object.DontDestroyOnLoad(managerObject);
        }

        /// <summary>
        /// Runs after each manifest fetch. On success, every entry with a file name gets a
        /// FileInfo, a download URL and a server timestamp, and is queued with a null callback. On
        /// failure nothing changes except that the queue is pumped, which returns early while Toc
        /// is still null.
        /// </summary>
        private void OnManifestDownloaded(Boolean success, TocElement[] toc)
        {
            if (success)
            {
                if (toc == null)
                {
                    LogIt.Error(this, "OnManifestDownloaded received success but no toc");
                    return;
                }

                // Dictionary.Add throws on a null or duplicate fileName, so each manifest entry
                // needs a unique, non-null name before any of the loop below runs.
                Toc = new Dictionary<string, TocElement>(toc.Length);
                foreach (TocElement entry in toc)
                {
                    Toc.Add(entry.fileName, entry);
                }

                for (int i = 0; i < toc.Length; i++)
                {
                    // A missing field is only logged, and the entry is still processed. An entry
                    // with an empty lastModifiedOn is skipped later by TryParse.
                    if (string.IsNullOrEmpty(toc[i].CDNURL) || string.IsNullOrEmpty(toc[i].fileName) ||
                        string.IsNullOrEmpty(toc[i].lastModifiedOn))
                    {
                        LogIt.Error(this, "Missing data from the toc");
                    }

                    // VersionedCDNURL will be null for manifest files, but that's okay. Only use it files in order to mimic Android behavior.
                    string downloadUrl = !string.IsNullOrEmpty(toc[i].VersionedCDNURL) ? toc[i].VersionedCDNURL : toc[i].CDNURL;
                    string filename = toc[i].fileName;

                    if (string.IsNullOrEmpty(filename))
                    {
                        LogIt.Error(this, "Manifest has a null or empty filename");
                    }
                    else
                    {
                        // Adds an entry only if none exists. Entries seeded from stored timestamps
                        // keep their UnverifiedLocal state and are just updated below.
                        CreateFileInfo(filename);

                        int serverUtcSeconds;
                        // lastModifiedOn must be whole seconds that fit in an int. Anything else
                        // skips the entry after CreateFileInfo has run, leaving it with no URL and
                        // not queued.
                        if (!int.TryParse(toc[i].lastModifiedOn, out serverUtcSeconds))
                        {
                            LogIt.Error(this, "Invalid lastModifiedOn in the toc for " + filename);
                            continue;
                        }
                        DateTimeOffset lastModifiedUtc = ConvertServerUtcSeconds(serverUtcSeconds);

                        // The URL is reset to the versioned one on every refresh. A fallback
                        // chosen by FallbackToUnversioned therefore lasts only until the next
                        // manifest.
                        FileInfoDictionary[filename] = FileInfoDictionary[filename]
                            .SetDownloadUri(downloadUrl)
                            .SetServerModifiedTimestamp(lastModifiedUtc);

                        // Every file is queued on each refresh, including ones already current.
                        // DoDownload's timestamp check turns those into a quick Ready with no
                        // network request.
                        DownloadQueue.Add(new DownloadRequest(filename, null));
                    }
                }

                // Migration runs first and creates the Downloads folder. Directory.GetFiles in
                // DeleteOldDownloadedFiles needs that folder to exist, and migrated files are
                // already named in Toc, so the deletion pass keeps them.
                MigrateFilesFromOldToNewDirectory();
                DeleteOldDownloadedFiles();
            }
            else
            {
                LogIt.Warn(this, "Unable to get TOC");
            }

            // Called on both paths, so requests queued before the manifest arrived start as soon
            // as Toc is filled.
            ProcessDownloadQueue();
        }

        /// <summary>
        /// Treats the value as seconds after the Unix epoch in UTC. For example, 3600 becomes the
        /// epoch plus one hour at offset zero.
        /// </summary>
        private DateTimeOffset ConvertServerUtcSeconds(int secondsSinceNinteenSeventy)
        {
            DateTimeOffset epoch = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);
            return epoch + new TimeSpan(0, 0, 0, secondsSinceNinteenSeventy);
        }

        /// <summary>
        /// Starts at most one download per call, and only once both dictionaries hold entries. The
        /// running DoDownload calls back here when it finishes, which keeps the queue draining one
        /// file at a time.
        /// </summary>
        private void ProcessDownloadQueue()
        {
            if (FileInfoDictionary == null || FileInfoDictionary.Count <= 0 || Toc == null ||  Toc.Count <= 0)
            {
                LogIt.Garth(this, "Not Initialized yet. FileInfoDictionary.Count: " + (FileInfoDictionary != null ? FileInfoDictionary.Count.ToString() : "null") + " and Toc.Length: " + (Toc != null ? Toc.Count.ToString() : "null"));
                return;
            }

            if (!IsDownloading && DownloadQueue.Count > 0)
            {
                // sort so we prioritize high priority requests.
                DownloadQueue.Sort(PriorityComparison);

                // The head request is removed right after the coroutine starts. StartCoroutine
                // runs DoDownload up to its first yield before returning, and the entry is gone
                // only after that.
                StartCoroutine(DoDownload(DownloadQueue[0].Filename, DownloadQueue[0].ResultCallback));
                DownloadQueue.RemoveAt(0);
            }
        }

        /// <summary>
        /// Moves each listed file from the old cache folder into Downloads. When both copies exist,
        /// the Downloads copy wins and the old one is deleted. Files not named in Toc stay in the
        /// old folder.
        /// </summary>
        private void MigrateFilesFromOldToNewDirectory()
        {
            string legacyStorageFolder = Application.temporaryCachePath + "/";
            string localStorageFolder = GetLocalStoragePath();

            if (!Directory.Exists(localStorageFolder))
            {
                Directory.CreateDirectory(localStorageFolder);
            }

            foreach (KeyValuePair<string, TocElement> tocEntry in Toc)
            {

                string filename = tocEntry.Key;
                string oldPath = legacyStorageFolder + filename;
                string localPath = GenerateLocalPath(filename);

                bool oldFileExists = File.Exists(oldPath);
                if (oldFileExists)
                {
                    bool localFileExists = File.Exists(localPath);
                    if (!localFileExists)
                    {
                        File.Move(oldPath, localPath);
                    }
                    // True when the move was skipped because a Downloads copy already existed, so
                    // the stale legacy copy is removed.
                    bool fileNotMoved = File.Exists(oldPath);
                    if (fileNotMoved)
                    {
                        File.Delete(oldPath);
                    }
                }
            }
        }

        /// <summary>
        /// Compares bare file names only. Any file in Downloads that the current manifest does not
        /// name is deleted, including files queued from earlier manifests.
        /// </summary>
        private void DeleteOldDownloadedFiles()
        {
            string localStorageFolder = GetLocalStoragePath();
            string[] downloadedFilenames = Directory.GetFiles(localStorageFolder);

            foreach(string downloadedFilename in downloadedFilenames)
            {
                string filename = Path.GetFileName(downloadedFilename);
                bool isInToc = Toc.ContainsKey(filename);
                if (!isInToc)
                {
                    // File was removed from the toc but still exists on the client. Delete the local file.
                    File.Delete(downloadedFilename);
                }
            }
        }

        /// <summary>
        /// Returns a positive value when b outranks a, so higher values sort first. For example, a
        /// at 1 and b at 3 gives 2, placing b ahead of a.
        /// </summary>
        private int PriorityComparison(DownloadRequest a, DownloadRequest b)
        {
            // b - a so item with higher priority will be sorted to the front.
            return (int)b.Priority - (int)a.Priority;
        }

        /// <summary>
        /// Downloads one file or confirms its local copy, reports the result to the callback, then
        /// clears IsDownloading and pumps the queue. The file is fetched when the local copy is
        /// missing, empty, has no known server time, or has a client timestamp that differs from
        /// the server's.
        /// </summary>
        private IEnumerator DoDownload(string fileNameWithExt, Action<CdnResult> callback)
        {
            // An unknown name fails fast. IsDownloading is not set on this path, and the queue is
            // pumped after one frame.
            if (!FileInfoDictionary.ContainsKey(fileNameWithExt))
            {
                LogIt.Warn(this, "cannot find file info for " + fileNameWithExt);
                if (callback != null)
                {
                    callback(new CdnResult(null, "file info not found for " + fileNameWithExt));
                }
                yield return null;
                ProcessDownloadQueue();
                yield break;
            }

            // While the entry is in Processing, GetLocalPath returns null for it, so callers wait
            // instead of reading a file that may be replaced.
            FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.Processing);
            
            IsDownloading = true;

            // Refreshes the path, on-disk size and stored client timestamp, which the checks below
            // read.
            GetLocalFileInfo(fileNameWithExt);

            bool shouldDownload = true;
            {
                FileInfo fileInfo = FileInfoDictionary[fileNameWithExt];
                bool localFileExists = File.Exists(fileInfo.LocalPath);
                if (localFileExists)
                {
                    shouldDownload = false;
                    // For example, a file left at 0 bytes by an interrupted download is fetched
                    // again even if its timestamps match.
                    if (FileInfoDictionary[fileNameWithExt].FileSizeOnClient == 0)
                    {
                        // the file was created but does not have any size
                        shouldDownload = true;
                    }

                    DateTimeOffset newServerTimestamp = FileInfoDictionary[fileNameWithExt].LastModifiedOnServer;
                    // The default value means the manifest never stamped this entry, for example
                    // one seeded only from stored timestamps. Without a server time the copy
                    // cannot be judged current.
                    if (newServerTimestamp == default(DateTimeOffset))
                    {
                        LogIt.Error(this, "Why is server timestamp " + default(DateTimeOffset));
                        shouldDownload = true;
                    }

                    // Any difference, not just a newer server time, triggers a fresh download.
                    if (newServerTimestamp != FileInfoDictionary[fileNameWithExt].LastModifiedOnClient)
                    {
                        shouldDownload = true;
                    }
                }
            }
            
            if (shouldDownload)
            {
				UnityWebRequest webRequest = null;

                bool downloadError = false;
                string errorText = String.Empty;

                {
                    FileInfo fileInfo = FileInfoDictionary[fileNameWithExt];
                    // An entry without a URL, such as one whose lastModifiedOn failed to parse,
                    // goes down the failure path without a request.
                    if (String.IsNullOrEmpty(fileInfo.DownloadUri))
                    {
                        downloadError = true;
                        errorText = "Invalid Download URL.";
                    }
                    else
                    {                        
                        FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.Downloading);

                        // download the file bytes
                        {
                            FileInfo fileInfo2 = FileInfoDictionary[fileNameWithExt];
							webRequest = new UnityWebRequest(fileInfo2.DownloadUri);
                        }

                        // delete any files in the way by force so they can be replaced
                        {
                            FileInfo fileInfoToDelete = FileInfoDictionary[fileNameWithExt];
                            // The old file is removed before the handler opens the same path,
                            // because DownloadHandlerFile writes straight to LocalPath.
                            File.Delete(fileInfoToDelete.LocalPath);
                        }

                        // let ios release the reference to the file being deleted
                        yield return new WaitForEndOfFrame();

						// Streams the response to disk in 4096-byte buffers. FileShare.ReadWrite
						// lets other readers open the file while it is being written.
						webRequest.downloadHandler = new DownloadHandlerFile(FileInfoDictionary[fileNameWithExt].LocalPath, 4096, FileShare.ReadWrite);
                        
                        FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.SavingLocally);
                        
                        yield return webRequest.Send();
                        
                        // Transport errors and HTTP status codes of 400 or more both count as
                        // failures. For example, a 404 gives the error text "HTTP 404".
                        if (webRequest.isError || webRequest.responseCode >= 400)
                        {
                            downloadError = true;
                            errorText = webRequest.isError ? webRequest.error : "HTTP " + webRequest.responseCode;
                        }
                    }
                }

                if (!downloadError)
                {
                    FileInfo tempFileInfo = FileInfoDictionary[fileNameWithExt];

                    // Copies the server time into the client time. The next check against the same
                    // manifest then finds them equal and skips the download.
                    tempFileInfo = tempFileInfo.SetClientModified(tempFileInfo.LastModifiedOnServer).SetState(FileStateEnum.Ready);
                    FileInfoDictionary[fileNameWithExt] = tempFileInfo;

                    // Persists the time, so after a restart InitializeFileInfoDictionary can still
                    // match this file against the manifest.
                    FileTimestamps.SetTimestamp(tempFileInfo.Filename, tempFileInfo.LastModifiedOnServer);

                    FileInfoDictionary[fileNameWithExt] = tempFileInfo;

                    // A throwing callback is caught and logged, so the coroutine still reaches the
                    // lines that clear IsDownloading and pump the queue.
                    try
                    {
                        if (callback != null)
                        {
                            var success = new CdnResult(fileNameWithExt, FileInfoDictionary[fileNameWithExt].LocalPath);
                            callback(success);
                        }
                    }
                    catch (Exception exception)
                    {
                        LogIt.Error(this, "cdnDownloadException " + exception + ": " + exception.Message);
                    }
                }
                else
                {
                    LogIt.Error(this, "Download has failed.\nFile - " + fileNameWithExt + "\nPath - " + FileInfoDictionary[fileNameWithExt].DownloadUri + "\nError - " + errorText);

                    {
                        // Waits half a second before the retry is queued.
                        yield return new WaitForSeconds(0.5f);
                        // Go back to the proper state.
                        {
                            FileInfo fileInfo = FileInfoDictionary[fileNameWithExt];
                            bool localFileExists = File.Exists(fileInfo.LocalPath);
                            if (localFileExists)
                            {
                                // Any file left on disk, even partial, is marked UnverifiedLocal,
                                // so GetLocalPath may return it. Without a file the entry goes
                                // back to Queued.
                                FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.UnverifiedLocal);
                            }
                            else
                            {
                                FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.Queued);
                            }
                        }

                        // Switches to the unversioned URL before the retry is queued, so the retry
                        // uses the other address when one exists.
                        FallbackToUnversioned(fileNameWithExt);
                        // The retry carries no callback. The original caller learns of the failure
                        // only through the failure result sent next.
                        DownloadQueue.Add(new DownloadRequest(fileNameWithExt, null));

                        try
                        {
                            if (callback != null)
                            {
                                var failure = new CdnResult(null, "download failed for " + fileNameWithExt);
                                callback(failure);
                            }
                        }
                        catch (Exception exception)
                        {
                            LogIt.Error(this, "cachedException " + exception + ": " + exception.Message);
                        }
                    }
                }
                if (webRequest != null)
                {
                    webRequest.Dispose();
                }
            }
            else
            {
                // A current local copy is reported as Ready without any network request.
                FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.Ready);

                try
                {
                    if (callback != null)
                    {
                        callback(new CdnResult(fileNameWithExt, FileInfoDictionary[fileNameWithExt].LocalPath));
                    }
                }
                catch (Exception exception)
                {
                    LogIt.Error(this, "cacheException " + exception + ": " + exception.Message);
                }
            }

            yield return new WaitForEndOfFrame(); // Give Unity a chance to unload the disk cache asset bundle.

            // Cleared only after the end-of-frame wait, so the next download starts once the
            // current file is released.
            IsDownloading = false;
            ProcessDownloadQueue();
        }

        /// <summary>
        /// Switches the entry's URL from versioned to unversioned only when the versioned one was
        /// the one just tried and an unversioned one exists. Otherwise the URL is left as it is, so
        /// the retry uses the same address.
        /// </summary>
        private void FallbackToUnversioned(string fileNameWithExt)
        {
            if (FileInfoDictionary == null)
            {
                LogIt.Error(this, "Failed to download " + fileNameWithExt + " but these a null m_fileInfoDictionary");
                return;
            }

            FileInfo fileInfo;
            if (!FileInfoDictionary.TryGetValue(fileNameWithExt, out fileInfo))
            {
                LogIt.Error(this, "Unable to find FileInfo for " + fileNameWithExt);
                return;
            }

            if (Toc == null || Toc.Count <= 0)
            {
                LogIt.Error(this, "Unable to find Toc");
                return;
            }

            // Nullable wrapper, so the lookup's result can be tested with HasValue instead of
            // relying on a default struct.
            TocElement? tocElement = null;
            if (Toc.ContainsKey(fileNameWithExt))
            {
                tocElement = Toc[fileNameWithExt];
            }

            if (!tocElement.HasValue)
            {
                LogIt.Error(this, "Fallback was not able to find a TocElement.");
                return;
            }

            TocElement toc = tocElement.Value;
            string downloadUri = fileInfo.DownloadUri;
            string unversionedUri = toc.CDNURL;
            string versionedUri = toc.VersionedCDNURL;

            // For example, if the failed URL equals VersionedCDNURL and CDNURL is non-empty, the
            // next attempt uses CDNURL. If the failed URL was already CDNURL, nothing changes.
            bool hasVersionedBeenTried = !String.IsNullOrEmpty(downloadUri) && downloadUri == versionedUri && !String.IsNullOrEmpty(unversionedUri);
            if (hasVersionedBeenTried)
            {
                FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetDownloadUri(unversionedUri);
            }
        }

        #region Public Class Functions with Callbacks
        /// <summary>
        /// Adds a NotQueued entry only for unknown names, then fills it from disk. If the file
        /// exists, GetLocalFileInfo marks it UnverifiedLocal.
        /// </summary>
        private void CreateFileInfo(string fileNameWithExt)
        {
            bool doesntAlreadyHaveFileInfo = !HasFileInfo(fileNameWithExt);
            if (doesntAlreadyHaveFileInfo)
            {
                FileInfo fileInfo = new FileInfo(fileNameWithExt, FileStateEnum.NotQueued);
                FileInfoDictionary.Add(fileNameWithExt, fileInfo);

                GetLocalFileInfo(fileNameWithExt, true);
            }
        }

        /// <summary>
        /// Always rewrites LocalPath. Size and client timestamp are only updated when the file
        /// exists, so a missing file keeps the values the entry already had.
        /// </summary>
        private void GetLocalFileInfo(string fileNameWithExt, Boolean isCreate = false)
        {
            String localStoragePath = GetLocalStoragePath();
            string localPath = localStoragePath + fileNameWithExt;
            FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetLocalPath(localPath);

            System.IO.FileInfo localFile = new System.IO.FileInfo(localPath);
            bool fileExists = (localFile.Exists);

            if (fileExists)
            {
                long fileSizeInBytes = localFile.Length;
                FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].ChangeClientFileSize(fileSizeInBytes);

                // A file on disk without a stored timestamp keeps its previous client time. For a
                // new entry that leaves the default value, which differs from any real server
                // time, so DoDownload fetches it again.
                if (FileTimestamps.HasTimestamp(fileNameWithExt))
                {
                    DateTimeOffset timestamp = FileTimestamps.GetTimestamp(fileNameWithExt);
                    FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetClientModified(timestamp);
                }
                else
                {
                    LogIt.Warn(this, "How do we have downloaded file " + fileNameWithExt + " from the server, but no associated server timestamp? (Ignore if you just cleared PlayerPrefs!)");
                }

                if (isCreate)
                {
                    FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.UnverifiedLocal);
                }
            }
        }
        #endregion Public Class Functions with Callbacks

        /// <summary>
        /// When the file is already usable, the callback runs right away and the request is not
        /// queued. Otherwise the request is queued and the queue is pumped; it may wait for the
        /// manifest or the running download.
        /// </summary>
        public void GetLocalPathAsync(DownloadRequest request)
        {
            if (string.IsNullOrEmpty(request.Filename))
            {
                LogIt.Error(this, "Cannot download a null or empty filename.");
                return;
            }

            string localPath = GetLocalPath(request.Filename);
            if (!string.IsNullOrEmpty(localPath)) // file already exists
            {
                // With no callback, nothing is reported, and control falls through to queuing the
                // request even though the file exists.
                if (request.ResultCallback == null)
                {
                    LogIt.Warn(this, "null request.ResultCallback for " + request.Filename);
                } 
                else
                {
                    CdnResult result = new CdnResult(request.Filename, localPath);
                    try
                    {
                        // A throwing callback is only logged, and the request still counts as
                        // served and is not queued.
                        request.ResultCallback(result);
                    }
                    catch (Exception exception)
                    {
                        LogIt.Error(this, "Received " + exception + ": " + exception.Message);
                    }
                    return; 
                }
            }

            DownloadQueue.Add(request);
            ProcessDownloadQueue();
        }

        #region Implementation - Data 
        /// <summary>
        /// JsonUtility matches the manifest's JSON keys to these field names exactly, so renaming a
        /// field breaks parsing of that key.
        /// </summary>
        [Serializable]
        public struct TocElement
        {
            public String CDNURL; // The unversioned file to download
            public String fileName;
            /// <summary>
            /// Parsed by OnManifestDownloaded as whole seconds after the Unix epoch.
            /// </summary>
            public String lastModifiedOn; // When was this file last updated on the CDN which indicates which needs to be updated.  
            public String VersionedCDNURL; // The versioned file to download.
        }

        /// <summary>
        /// Wrapper needed because JsonUtility cannot parse a top-level array. The manifest's list
        /// must sit under the TOC key.
        /// </summary>
        [Serializable]
        private struct TocResponse
        {
            public List<TocElement> TOC; // Table of Content
        }

        #endregion Implementation - Data

    }
}
