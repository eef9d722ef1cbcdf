/*
 * Runs one persistent popup manager. Popups are loaded from Resources by config key, instantiated
 * once under an attach point, and kept in a key-to-instance map. They are shown and hidden through
 * a stack whose last element is the visible top. Public calls never change visibility directly:
 * they enqueue a PopupCommand and start a single coroutine that drains the queue one command at a
 * time, waiting for each popup's intro or outro event before moving on. Closing the top popup
 * reopens the one below it, and a shared dim scrim is created lazily and toggled by each popup's
 * config. Scene loads pre-cache configured popups, while scene unloads stop all routines and reset
 * every popup, the stack and the queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuameVio.Purchasing;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.Popups {
    public class NewPopupService : MonoBehaviour, IPopupService {

        /// <summary>
        /// Lookup table for popup keys: each entry gives a resource path plus caching, dimming and
        /// destroy-on-hide flags. It is searched linearly by key, and the first match wins.
        /// </summary>
        [SerializeField]
        private List<PopupConfig> m_popupConfigs;

        /// <summary>
        /// Parent for popups and the scrim; when unset, attachPoint falls back to this object's own
        /// transform.
        /// </summary>
        [SerializeField]
        private Transform m_attachPoint;

        /// <summary>
        /// Prefab for the shared dim scrim; it must carry an IPopup component or InstantiateScrim
        /// refuses to create it.
        /// </summary>
        [SerializeField]
        private GameObject m_dimPopupPrefab;

        [SerializeField]
        private AudioClip m_genericPopupOpenSFX;

        [SerializeField]
        private AudioClip m_genericPopupCloseSFX;

        /// <summary>
        /// Instantiated once in Awake under the parent below; its child Animator drives
        /// LoadingIndicatorVisible.
        /// </summary>
        [SerializeField]
        private GameObject m_loadingIndicatorObject;

        [SerializeField]
        private Transform m_loadingIndicatorAttachParent;

        [SerializeField]
        private Camera m_popupCamera;

        /// <summary>
        /// Null when no loading indicator prefab is set, in which case the getter reports false.
        /// </summary>
        private Animator loadingAnimator;

        /// <summary>
        /// True while ProcessCommandsRoutine is draining the queue, which prevents a second drain
        /// routine. ResetPopups clears it by hand because StopAllCoroutines skips the routine's own
        /// reset at its end.
        /// </summary>
        private bool _isProcessingCommands = false;

        /// <summary>
        /// Created on the first ShowScrim(true) and reused afterwards.
        /// </summary>
        private IPopup m_scrim;

        /// <summary>
        /// Ordered bottom to top, so the last element is the active popup. Popups below the top may
        /// be hidden but kept here, so they reopen when the top one closes.
        /// </summary>
        private List<IPopup> m_popupStack;
        /// <summary>
        /// Pending commands from the public calls, handled strictly in arrival order.
        /// </summary>
        private Queue<PopupCommand> m_popupCommandQueue;

        /// <summary>
        /// Maps each key to its live instance. GetPopup reuses entries, and closing a DestroyOnHide
        /// popup removes its entry.
        /// </summary>
        private Dictionary<string, IPopup> m_instantiatedPopups;

        public static IPopupService Instance { get; private set; }

        public bool LoadingIndicatorVisible {
            get {
                if (loadingAnimator == null) {
                    return false;
                }
                return loadingAnimator.GetBool("IsOn");
            }
            // The setter needs the Animator created in Awake, since only the getter checks for
            // null.
            set => loadingAnimator.SetBool("IsOn", value);
        }

        public Camera PopupupCamera => m_popupCamera;

        /// <summary>
        /// Keys come out in the serialized config order, duplicates included.
        /// </summary>
        public string[] GetKeys() {
            return m_popupConfigs.Select(config => config.Key).ToArray();
        }

        /// <summary>
        /// Builds the collections before Start or any scene callback can use them. It also spawns
        /// the loading indicator hidden before its Animator is enabled.
        /// </summary>
        private void Awake() {
            DontDestroyOnLoad(this.gameObject);
            m_instantiatedPopups = new Dictionary<string, IPopup>();
            m_popupCommandQueue = new Queue<PopupCommand>();
            m_popupStack = new List<IPopup>();
            if (m_loadingIndicatorObject == null) {
                LogIt.Error(this, "Missing a loading indicator!");
            }
            else {
                var go = Instantiate(m_loadingIndicatorObject, m_loadingIndicatorAttachParent.position, m_loadingIndicatorAttachParent.rotation, m_loadingIndicatorAttachParent);
                loadingAnimator = go.GetComponentInChildren<Animator>();
                LoadingIndicatorVisible = false;
                loadingAnimator.enabled = true;
            }
        }
        
        /// <summary>
        /// Caches popups for the scene already active at startup; later scenes are handled by
        /// HandleSceneLoaded.
        /// </summary>
        private void Start() {
            var scene = SceneManager.GetActiveScene();
            CachePopups(scene);

        }

        /// <summary>
        /// Removing each handler before adding it keeps it from being registered twice if the
        /// component is re-enabled.
        /// </summary>
        private void OnEnable() {
            SceneManager.sceneLoaded -= HandleSceneLoaded;
            SceneManager.sceneLoaded += HandleSceneLoaded;
            SceneManager.sceneUnloaded -= HandleSceneUnloaded;
            SceneManager.sceneUnloaded += HandleSceneUnloaded;
        }
        private void OnDisable() {
            SceneManager.sceneLoaded -= HandleSceneLoaded; SceneManager.sceneUnloaded -= HandleSceneUnloaded;
        }
        private void HandlePreloadLevelEvent() {
            ResetPopups();
        }
        /// <summary>
        /// Any unloaded scene resets all popup state, including routines still waiting on
        /// transitions.
        /// </summary>
        private void HandleSceneUnloaded(Scene arg0) {
            ResetPopups();
        }
        /// <summary>
        /// Each loaded scene, additive loads included, pre-instantiates its configured popups.
        /// </summary>
        private void HandleSceneLoaded(Scene loadedScene, LoadSceneMode loadMoad) {
            CachePopups(loadedScene);

        }
        /// <summary>
        /// Pre-instantiates every config with Cache set whose CacheOnScenes list is null, empty, or
        /// names this scene, and logs how long each took. For example, CacheOnScenes {"Menu"}
        /// caches on a scene named Menu but not on one named Game, while an empty list caches on
        /// both. GetPopup returns early for keys already instantiated, so repeated scene loads only
        /// time a map lookup.
        /// </summary>
        private void CachePopups(Scene loadedScene) {
            if (m_popupConfigs == null) {
                LogIt.Error(this, "null m_popupConfigs");
                return;
            }
            string sceneName = loadedScene.name;
            // An empty name still lets configs without a scene list be cached; scene-restricted
            // configs are then skipped.
            if (String.IsNullOrEmpty(sceneName)) {
                LogIt.Error(this, "Unexpected empty scene name");
            }

            string log = "Seconds to cache popups:";
            for (int k = 0; k < m_popupConfigs.Count; k++) {
                PopupConfig popupConfig = m_popupConfigs[k];
                if (popupConfig.Cache == false) {
                    continue;
                }
                bool cacheThis = popupConfig.CacheOnScenes == null || popupConfig.CacheOnScenes.Count <= 0 || !String.IsNullOrEmpty(sceneName) && popupConfig.CacheOnScenes.Contains(sceneName);
                if (cacheThis) {


                    float t1 = Time.realtimeSinceStartup;
                    GetPopup<IPopup>(popupConfig.Key);
                    float secondsToLoad = Time.realtimeSinceStartup - t1;
                    log += "\n" + popupConfig.Key + ": " + secondsToLoad;
                }
            }
            LogIt.Log(this, log);
        }

        /// <summary>
        /// Enqueues a close. A popup missing from the stack is logged but still queued, and the
        /// close routine later reports that it cannot remove it.
        /// </summary>
        public void ClosePopup(IPopup popup) {
            if (popup == null) {
                LogIt.Error(this, "Cannot close a null popup.");
                return;
            }
            // lastFrameCommandAccepted only feeds this warning; commands from the same frame are
            // still queued and run in order.
            if (lastFrameCommandAccepted >= Time.frameCount) {
                LogIt.Warn(this, "PopupService received two commands in the same frame");
            }
            lastFrameCommandAccepted = Time.frameCount;
            if (!m_popupStack.Contains(popup)) {
                LogIt.Error(this, "ClosePopup cannot find " + popup + " in the stack.");
            }

            var popupCommand = new PopupCommand(popup, PopupAction.Close);
            m_popupCommandQueue.Enqueue(popupCommand);
            ProcessCommands();
        }

        /// <summary>
        /// Gets or creates the popup by key and binds the view model only if the instance
        /// implements IPopupView for that model type. Otherwise it returns null and leaves the
        /// popup unchanged.
        /// </summary>
        public IPopupView<T> GetPopupView<T>(string popupKey, T viewModel) where T : IViewModel {
            IPopup popup = GetPopup<IPopup>(popupKey);
            var popupView = popup as IPopupView<T>;
            if (popupView == null) {
                LogIt.Error(this, "Unable to find a PopupView with popupKey " + popupKey + " with ViewModel " + viewModel);
                return null;
            }
            popupView.ViewModel = viewModel;
            return popupView;
        }

        /// <summary>
        /// Starts the drain routine only when none is running; a running routine picks up the new
        /// command from the queue.
        /// </summary>
        private void ProcessCommands() {
            if (_isProcessingCommands) {
                return;
            }
            StartCoroutine(ProcessCommandsRoutine());
        }

        /// <summary>
        /// Runs each command to completion, including its transition waits, then waits one frame
        /// before the next, so commands never overlap.
        /// </summary>
        System.Collections.IEnumerator ProcessCommandsRoutine() {
            if (_isProcessingCommands) {
                LogIt.Error(this, "Why are we starting another ProcessCommandsRoutine when one should already be running?");
                yield break;
            }
            _isProcessingCommands = true;
            while (m_popupCommandQueue.Count > 0) {
                yield return StartCoroutine(ProcessSingleCommandRoutine(m_popupCommandQueue.Dequeue()));
                yield return null;
            }
            _isProcessingCommands = false;
        }

        /// <summary>
        /// Dispatches one command; CloseAllReset is the only action allowed without a popup.
        /// </summary>
        System.Collections.IEnumerator ProcessSingleCommandRoutine(PopupCommand popupCommand) {
            var popup = popupCommand.Popup;
            if (popup == null && popupCommand.Action != PopupAction.CloseAllReset) {
                LogIt.Error(this, "Cannot process command with a null popup.");
                yield break;
            }
            switch (popupCommand.Action) {
                case PopupAction.Close:
                    yield return StartCoroutine(ProcessCloseCommandRoutine(popup));
                    yield break;
                case PopupAction.CloseAllReset:
                    yield return StartCoroutine(ProcessCloseAllResetCommandRoutine());
                    break;
                case PopupAction.OpenAndCloseOthers:
                    yield return StartCoroutine(ProcessOpenAndCloseOthersCommandRoutine(popup));
                    yield break;
                case PopupAction.OpenAndPutOnTopOfStack:
                    yield return StartCoroutine(ProcessOpenAndPutOnTopOfStackCommandRoutine(popup));
                    yield break;
                case PopupAction.Unknown:
                default:
                    LogIt.Error(this, "Cannot process action " + popupCommand.Action + " for popup " + popupCommand.Popup);
                    yield break;
            }
        }

        /// <summary>
        /// Reopens a popup already on the stack, which happens when the popup above it closes. It
        /// moves the popup to the top, activates it and shows the scrim. After a frame it sets isOn
        /// and waits for IntroEndEvent before making the popup interactable. A popup not on the
        /// stack is handed to the push routine instead.
        /// </summary>
        private System.Collections.IEnumerator ProcessOpenRoutine(IPopup popup) {
            if (m_popupStack.Count <= 0 || !m_popupStack.Contains(popup)) {
                LogIt.Error(this, "Don't use ProcessOpenRoutine if the popup isn't on the stack");
                yield return StartCoroutine(ProcessOpenAndPutOnTopOfStackCommandRoutine(popup));
                yield break;
            }

            // Remove then Add moves an existing entry to the top without duplicating it.
            if (m_popupStack.Remove(popup)) {
                m_popupStack.Add(popup);
            }

            if (popup.isOn || popup.isTransitioningIn || popup.isTransitioningOut || popup.gameObjectActive) {
                LogIt.Warn(this,
                    Time.frameCount + " Opening popup " + popup + " but it already appears to be open. isOn: " + popup.isOn + ", isTransitioningIn: " + popup.isTransitioningIn +
                    ", isTransitioningOut: " + popup.isTransitioningOut + ", gameObjectActive: " + popup.gameObjectActive);
            }

            //Turn on the GameObject
            popup.gameObjectActive = true;
            ShowScrimIfNeeded(popup);
            // Gives the activated object one frame before its intro is triggered.
            yield return null;
            if (!popup.isOn) {
                if (popup.isTransitioningOut) {
                    LogIt.Error(this, "ERROR:::How did we try to open a popup while it is closing?");
                }
                bool transitionInCompleted = false;
                // The popup's intro end event sets this local flag, which is polled every frame.
                Action<IPopup> handleTransitionDone = (IPopup transitionedPopup) => { transitionInCompleted = true; };
                popup.IntroEndEvent -= handleTransitionDone;
                popup.IntroEndEvent += handleTransitionDone;
                popup.isOn = true;
                while (!transitionInCompleted) {
                    yield return null;
                }
                popup.IntroEndEvent -= handleTransitionDone;
            }
            // The popup becomes interactable only after the intro finishes, so input cannot reach
            // it mid-transition.
            popup.interactable = true;
            ShowScrimIfNeeded(popup);
            yield return null;
            yield break;
        }

        /// <summary>
        /// Pushes a popup and plays its intro. If the popup is already on top over another one, as
        /// OpenAndGoToFrontOfQueue arranges, the popup below is closed with keepOnStack so it stays
        /// in the stack for later reopening. A popup that already reports being on, transitioning
        /// or active is left as it is.
        /// </summary>
        private System.Collections.IEnumerator ProcessOpenAndPutOnTopOfStackCommandRoutine(IPopup popup) {
            yield return null;
            if (popup == null) {
                LogIt.Error(this, "Cannot open null popup");
                yield break;
            }
            if (m_popupStack.Count > 0) {
                if (m_popupStack.Contains(popup) && m_popupStack[m_popupStack.Count-1] != popup) {
                    LogIt.Error(this, "Double adding popup " + popup.gameObject.name + " to the stack.");
                }
                // Example: with stack [A, B] and B being opened, A runs its outro and is
                // deactivated but stays at index 0.
                if (m_popupStack.Count >= 2 && m_popupStack[m_popupStack.Count-1] == popup) {
                    var previousPopup = m_popupStack[m_popupStack.Count - 2];
                    if (previousPopup != popup) {
                        yield return StartCoroutine(ProcessCloseCommandRoutine(previousPopup, true));
                    }
                }
            }


            if (popup.isOn || popup.isTransitioningIn || popup.isTransitioningOut || popup.gameObjectActive) {
                LogIt.Warn(this, 
                           Time.frameCount + " Opening popup " + popup + " but it already appears to be open. isOn: " + popup.isOn + ", isTransitioningIn: " + popup.isTransitioningIn + 
                           ", isTransitioningOut: " + popup.isTransitioningOut+ ", gameObjectActive: "+popup.gameObjectActive);
                yield break;
            }
            // Three cases: a popup on the stack below the top is moved to the top; an absent
            // popup, or any popup on an empty stack, is appended; a popup already on top stays
            // there, so no duplicate is added.
            if (m_popupStack.Count > 0 && m_popupStack.Contains(popup) && m_popupStack[m_popupStack.Count - 1] != popup) {
                if (m_popupStack.Remove(popup)) {
                    LogIt.Error(this, "how are we opening a popup already on the stack?");
                }
                m_popupStack.Add(popup);
            } else if (m_popupStack.Count <= 0 || m_popupStack[m_popupStack.Count - 1] != popup) {
                m_popupStack.Add(popup);
            }
            // The scrim state follows the popup being opened, and is set before that popup's
            // object turns on.
            ShowScrimIfNeeded(popup);

            //Turn on the GameObject
            popup.gameObjectActive = true;
            yield return null;
            if (!popup.isOn)
            {
                if (popup.isTransitioningOut) {
                    LogIt.Error(this, "ERROR:::How did we try to open a popup while it is closing?");
                }
                bool transitionInCompleted = false;
                Action<IPopup> handleTransitionDone = (IPopup transitionedPopup) => { transitionInCompleted = true; };
                popup.IntroEndEvent -= handleTransitionDone;
                popup.IntroEndEvent += handleTransitionDone;
                popup.isOn = true;
                while (!transitionInCompleted) {
                    yield return null;
                }
                popup.IntroEndEvent -= handleTransitionDone;
            }
            popup.interactable = true;
            ShowScrimIfNeeded(popup);

            yield return null;
            yield break;
        }

        /// <summary>
        /// The scrim is on unless the popup's config sets HideDim; a popup with no config gets no
        /// scrim.
        /// </summary>
        private void ShowScrimIfNeeded(IPopup popup) {
            var popupConfig = GetPopupConfig(popup);
            if (popupConfig == null) {
                LogIt.Error(this, "can't find config for popup");
            }
            ShowScrim(popupConfig != null && !popupConfig.Value.HideDim);
        }
        /// <summary>
        /// Turning the scrim off never creates one. Turning it on creates one the first time, and
        /// does nothing if the prefab is not a popup.
        /// </summary>
        private void ShowScrim(bool scrimOn) {
            if (!scrimOn && m_scrim == null) {
                return;
            }
            if (m_scrim == null) {
                m_scrim = InstantiateScrim();
                if (m_scrim == null) {
                    return;
                }
            }
            m_scrim.isOn = scrimOn;
        }
        private IPopup InstantiateScrim() {
            bool isPopup = m_dimPopupPrefab.GetComponent<IPopup>() != null;
            if (!isPopup) {
                LogIt.Error(this, "not going to instantiate scrim because it is not a popup.");
                return null;
            }

            // Placed as the first sibling under the attach point, so popups added there draw in
            // front of the dim layer.
            var dimPopupGo = Instantiate<GameObject>(m_dimPopupPrefab, attachPoint);
            dimPopupGo.transform.localPosition = Vector3.zero;
            dimPopupGo.transform.localScale = Vector3.one;
            dimPopupGo.transform.SetAsFirstSibling();
            dimPopupGo.SetLayerForChildren(gameObject.layer, false);
            return dimPopupGo.GetComponent<IPopup>();
        }
        /// <summary>
        /// Reverse lookup: finds the popup's key by scanning the instance map, then looks up that
        /// key's config.
        /// </summary>
        private PopupConfig? GetPopupConfig(IPopup popup) {
            string key = GetPopupKey(popup);
            return GetPopupConfig(key);
        }
        private string GetPopupKey(IPopup popup) {
            if (popup == null) {
                LogIt.Error(this, "cannot get Popupkey of null.");
                return null;
            }
            foreach (KeyValuePair<string, IPopup> pair in m_instantiatedPopups) {
                if (pair.Value == popup) {
                    return pair.Key;
                }
            }
            LogIt.Error(this, "Could not find popup");
            return null;
        }
        /// <summary>
        /// Closes popups from the top down until the stack is empty, one frame apart, then pushes
        /// the new popup. Each close pops its entry and reopens the popup below, so lower popups
        /// briefly open before they too are closed.
        /// </summary>
        private System.Collections.IEnumerator ProcessOpenAndCloseOthersCommandRoutine(IPopup popup) {
            while (m_popupStack.Count > 0) {
                yield return ProcessCloseCommandRoutine(m_popupStack[m_popupStack.Count - 1]);
                yield return null;
            }
            yield return ProcessOpenAndPutOnTopOfStackCommandRoutine(popup);
        }
        /// <summary>
        /// Same top-down close as above, with no popup opened afterwards.
        /// </summary>
        private System.Collections.IEnumerator ProcessCloseAllResetCommandRoutine() {
            while (m_popupStack.Count > 0) {
                yield return ProcessCloseCommandRoutine(m_popupStack[m_popupStack.Count - 1]);
                yield return null;
            }

            // Clearing here drops every command queued behind this reset, including those queued
            // while it ran.
            m_popupCommandQueue.Clear();
        }
        /// <summary>
        /// Plays the outro if the popup is on, then deactivates the popup and recenters it. With
        /// keepOnStack false it also pops the popup from the stack and destroys it when its config
        /// sets DestroyOnHide. It then reopens the new top popup, or turns the scrim off if the
        /// stack is empty.
        /// </summary>
        private System.Collections.IEnumerator ProcessCloseCommandRoutine(IPopup popup, bool keepOnStack = false) {
            if (!popup.isOn || popup.isTransitioningOut || popup.isTransitioningIn) {
                LogIt.Warn(this, "Popup " + popup.gameObject.name + 
                    " is trying to close when it's already doing stuff. popup.isOn: " + popup.isOn + ", popup.isTransistioningOUt: " + 
                    popup.isTransitioningOut + ", popup.isTransitioningIn: " + popup.isTransitioningIn);
            }
            // Input is cut off before the outro starts.
            popup.interactable = false;
            if (popup.isOn) {
                if (popup.isTransitioningIn) {
                    LogIt.Warn(this, "ERROR:::How did we try to close a popup while it is opening?");
                }

                bool transitionOutCompleted = false;
                Action<IPopup> handleOutroTransitionDone = (IPopup transitionedPopup) => { transitionOutCompleted = true; };
                popup.OutroEndEvent -= handleOutroTransitionDone;
                popup.OutroEndEvent += handleOutroTransitionDone;
                popup.isOn = false;

                while (transitionOutCompleted == false) {
                    yield return null;
                }
                popup.OutroEndEvent -= handleOutroTransitionDone;
                // The scrim goes off after any outro; reopening the next popup turns it back on if
                // that popup's config wants it.
                ShowScrim(false);
            }

            //Turn off the GameObject
            popup.gameObjectActive = false;
            popup.gameObject.transform.localPosition = Vector3.zero;
            yield return null;
            if (keepOnStack == false) {
                // Searches from the top, where the closing popup normally sits; only the first
                // match is removed.
                for (int n = m_popupStack.Count - 1; n >= 0; n--) {
                    if (m_popupStack[n] == popup) {
                        m_popupStack.RemoveAt(n);
                        
                        var config = GetPopupConfig(popup);
                        bool destroyPopup = config != null && config.Value.DestroyOnHide;
                        if (destroyPopup) {
                            string key = GetPopupKey(popup);
                            // Dropping the map entry makes the next GetPopup for this key load a
                            // fresh instance.
                            m_instantiatedPopups.Remove(key);
                            UnityEngine.Object.Destroy(popup.gameObject);
                        }

                        if (m_popupStack.Count > 0) {
                            IPopup popupOnStack = m_popupStack[m_popupStack.Count - 1];
                            yield return null;
                            yield return StartCoroutine(ProcessOpenRoutine(popupOnStack));
                            yield break;
                        } else {
                            ShowScrim(false);
                            yield break;
                        }
                    }
                }
                LogIt.Error(this, "Unable to remove popup " + popup + " from the stack.");
            }

        }


        /// <summary>
        /// Frame of the last accepted public command, or -1 before any; used only for the
        /// same-frame warning.
        /// </summary>
        private int lastFrameCommandAccepted = -1;

        /// <summary>
        /// Top of the stack, or null when empty. It may be a popup still waiting to open, because
        /// OpenAndGoToFrontOfQueue pushes before its command runs.
        /// </summary>
        public IPopup activePopup {
            get {
                if (m_popupStack == null || m_popupStack.Count <= 0) {
                    return null;
                }
                return m_popupStack[m_popupStack.Count - 1];
            }

        }

        /// <summary>
        /// Returns the existing instance for the key when it is of type T. Otherwise it loads the
        /// prefab from the config's resource path, checks that it has a T component, and
        /// instantiates it under attachPoint with zeroed position and this object's layer. The new
        /// instance is stored and returned switched off and inactive. Returns null for an empty
        /// key, a missing config, a failed load or the wrong type.
        /// </summary>
        public T GetPopup<T>(string popupKey) where T : class, IPopup {
            if (string.IsNullOrEmpty(popupKey)) {
                LogIt.Error(this, "Missing popupKey");
                return null;
            }

            IPopup instantiatedPopup = null;
            if (m_instantiatedPopups.TryGetValue(popupKey, out instantiatedPopup)) {
                var existingPopup = instantiatedPopup as T;
                // The entry is of another type, so it is dropped from the map and a new instance
                // is loaded below.
                if (existingPopup == null) {
                    LogIt.Error(this, "Expected instantiated popup but got null");
                    m_instantiatedPopups.Remove(popupKey);
                }
                else {
                    return existingPopup;
                }
            }

            var config = GetPopupConfig(popupKey);
            if (config == null) {
                LogIt.Error(this, "Cannot find PopupConfig for " + popupKey);
                return null;
            }

            GameObject popupPrefab = null;
            try {
                PopupConfig c = config.Value;
                popupPrefab = Resources.Load<GameObject>(c.ResourcePath);

            }
            catch (Exception ex) {
                LogIt.Error(this, "Received " + ex + ": " + ex.Message);
                return null;
            }


            if (popupPrefab == null) {
                // Loads the path untyped only to report in the error what kind of asset sits
                // there.
                UnityEngine.Object anything = Resources.Load(config.Value.ResourcePath);
                string typeString = (anything != null) ? anything.GetType().ToString() : "null";
                LogIt.Error(this, "unable it instantiate " + popupKey + " from " + config.Value.ResourcePath + " . anythingType: " + typeString);
                return null;
            }

            var checkComponent = popupPrefab.GetComponent<T>();
            if (checkComponent == null) {
                LogIt.Error(this, "Cannot find type " + typeof(T) + " at " + config.Value.ResourcePath);
                return null;
            }


            var popupGO = Instantiate(popupPrefab, attachPoint.position, attachPoint.rotation, attachPoint);
            if (popupGO == null) {
                LogIt.Error(this, "Error instantiating " + popupKey);
                return null;
            }

            var popup = popupGO.GetComponent<T>();
            if (popup == null) {
                LogIt.Error(this, "Missing component");
                UnityEngine.Object.Destroy(popupGO);
                return null;
            }

            popupGO.transform.localPosition = Vector3.zero;
            popupGO.transform.localScale = Vector3.one;
            popupGO.SetLayerForChildren(gameObject.layer, true);
            RectTransform rectTransform = popupGO.transform as RectTransform;
            if (rectTransform != null) {
                rectTransform.anchoredPosition = Vector2.zero;
            }

            m_instantiatedPopups[popupKey] = popup;
            // New instances start hidden and inactive; only commands processed from the queue show
            // them.
            popup.isOn = false;
            popup.gameObjectActive = false;
            return popup;
        }
       

        /// <summary>
        /// Linear scan that returns null for an empty key, no configs, or no match. The result is
        /// nullable because PopupConfig is a value type.
        /// </summary>
        private PopupConfig? GetPopupConfig(string popupKey) {
            if (String.IsNullOrEmpty(popupKey)) {
                LogIt.Error(this, "Cannot get popup config for a null or empty popupKey");
                return null;
            }
            if (m_popupConfigs == null) {
                LogIt.Error(this, "null m_popupConfigs");
                return null;
            }
            for (int j = 0; j < m_popupConfigs.Count; j++) {
                if (m_popupConfigs[j].Key == popupKey) {
                    return m_popupConfigs[j];
                }
            }

            LogIt.Error(this, "Could not find popup config for " + popupKey);
            return null;
        }


        /// <summary>
        /// Queues a command that closes the whole stack and then opens this popup; the popup is not
        /// pushed until the command runs.
        /// </summary>
        public void OpenAndCloseOthers(IPopup popup) {
            if (popup == null) {
                LogIt.Error(this, "Cannot close a null popup.");
                return;
            }
            if (m_popupStack.Count > 0 && m_popupStack[m_popupStack.Count-1] == popup) {
                LogIt.Error(this, "Why are we trying to open a popup " + popup.gameObject.name + " that is already open?");
            }
            if (lastFrameCommandAccepted >= Time.frameCount) {
                LogIt.Warn(this, Time.frameCount + " PopupService received an OpenAndCloseOthers(" + popup + ") command even though another command was received in the same frame.");
            }
            lastFrameCommandAccepted = Time.frameCount;
            var popupCommand = new PopupCommand(popup, PopupAction.OpenAndCloseOthers);
            m_popupCommandQueue.Enqueue(popupCommand);
            ProcessCommands();
        }

        public bool isTransitioning { get; private set; }

        /// <summary>
        /// Queues a reset with no popup; when it runs, it closes every stacked popup and discards
        /// any later commands.
        /// </summary>
        public void CloseAllPopups() {
            if (lastFrameCommandAccepted >= Time.frameCount) {
                LogIt.Warn(this, "PopupService received two commands in the same frame");
            }
            lastFrameCommandAccepted = Time.frameCount;

            var popupCommand = new PopupCommand(null, PopupAction.CloseAllReset);
            m_popupCommandQueue.Enqueue(popupCommand);
            ProcessCommands();
        }

        /// <summary>
        /// Immediate reset that bypasses the queue. It stops every coroutine, including pending
        /// transition waits, switches off and clears listeners on every instance, and empties the
        /// stack and queue. Instances stay in the map for reuse.
        /// </summary>
        public void ResetPopups() {
            StopAllCoroutines();
            foreach (IPopup instantiatedPopup in m_instantiatedPopups.Values) {
                instantiatedPopup.interactable = false;
                instantiatedPopup.isOn = false;
                instantiatedPopup.ClearListeners();
                instantiatedPopup.gameObjectActive = false;
                instantiatedPopup.ResetPopup();
            }

            m_popupStack.Clear();
            _isProcessingCommands = false;
            m_popupCommandQueue.Clear();
            ShowScrim(false);
        }

        /// <summary>
        /// Pushes the popup onto the stack right away, then queues the open. Because the popup is
        /// already on top when the command runs, the open routine hides the popup beneath with
        /// keepOnStack, so closing this one later brings that one back.
        /// </summary>
        public void OpenAndGoToFrontOfQueue(IPopup popup) {
            if (popup == null) {
                LogIt.Error(this, "Cannot close a null popup.");
                return;
            }
            if (lastFrameCommandAccepted >= Time.frameCount) {
                LogIt.Warn(this, "PopupService received two commands in the same frame");
            }
            lastFrameCommandAccepted = Time.frameCount;
            var found = m_popupStack.Remove(popup);
            if (found) {
                LogIt.Error(this, "Unexpected " + popup + " already on the stack when attempting to open.");
            }
            m_popupStack.Add(popup);


            var popupCommand = new PopupCommand(popup, PopupAction.OpenAndPutOnTopOfStack);
            m_popupCommandQueue.Enqueue(popupCommand);
            ProcessCommands();
        }

        public Transform attachPoint {
            get {
                return m_attachPoint == null ? this.transform : m_attachPoint;
            }
        }

        /// <summary>
        /// Runs after the first scene loads and instantiates the PopupService prefab from
        /// Resources; Awake on that instance marks it DontDestroyOnLoad.
        /// </summary>
        [RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void CreateInstance() {
            if (Instance != null) {
                LogIt.Error(nameof(NewPopupService), "Instance already exists");
            }

            var servicePrefab = Resources.Load<NewPopupService>("PopupService");
            if (servicePrefab == null) {
                LogIt.Error(nameof(NewPopupService), "Unable to load prefab at PopupService");
                return;
            }


            Instance = Instantiate(servicePrefab) ;
            if (Instance == null) {
                LogIt.Error(nameof(NewPopupService), "null Instance");
            }

        }
    }

    /// <summary>
    /// Queued work item pairing a popup with an action; the popup is null only for CloseAllReset.
    /// </summary>
    public struct PopupCommand : System.IEquatable<PopupCommand> {
        public IPopup Popup;
        public PopupAction Action;

        public PopupCommand(IPopup popup, PopupAction action) {
            Popup = popup;
            Action = action;
        }

        public bool Equals(PopupCommand other) {
            return other.Popup == Popup && other.Action == Action;
        }

        public override bool Equals(System.Object obj) {
            if (obj is PopupCommand) {
                var other = (PopupCommand)obj;
                return Equals(other);
            }
            return false;
        }
        /// <summary>
        /// Equal commands share the same popup, so hashing only the popup, or only the action when
        /// the popup is null, stays consistent with Equals.
        /// </summary>
        public override int GetHashCode() {
            if (Popup == null) {
                return Action.GetHashCode();
            } else {
                return Popup.GetHashCode();
            }
        }

        public override string ToString() {
            string popupString = Popup != null ? Popup.ToString() : "null";
            return "PopupCommand [Popup " + popupString+ ", Action " + Action + "]";
        }
    }
}
