/*
 * Persistent singleton that changes scenes behind a popup transition. LoadLevel starts a coroutine
 * that shows the popup, waits for its intro to end and raises PreLoadLevelEvent. It then switches
 * to an empty scene and releases packs, bundles, textures, cache and unused assets, and loads the
 * target scene. After that it hides the popup, waits for the outro and reports the load time. The
 * coroutine and the popup callbacks share the locked flag, which the callbacks clear to release
 * each wait.
 */
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.SceneManagement;
using QuameVio.BubbleShooter;
using QuameVio.MinimapEvent;
using QuameVio.Popups;
using QuameVio.ServerService;

using LogItExtensions;

namespace QuameVio.Lannodex {
    public class LoadingScreenLoader : MonoBehaviour {
        #region Event handler boilerplate
        /// <summary>
        /// The empty delegate initializer lets the event be raised without a null check, even when
        /// nothing has subscribed.
        /// </summary>
        public event Action PreLoadLevelEvent = delegate { };
        #endregion

        #region Singleton
        private static LoadingScreenLoader instance;
        #endregion

        private bool m_isLoading;
        /// <summary>
        /// Setting this also turns raycast blocking on the UI blocker on or off, so input is
        /// swallowed for the whole load; uiBlocker must be assigned.
        /// </summary>
        public bool isLoading {
            get { return m_isLoading; }
            private set {
                m_isLoading = value;
                uiBlocker.blocksRaycasts = m_isLoading;
            }
        }

        [SerializeField]
        private AnimatorPopup popup;
        [SerializeField]
        private CanvasGroup uiBlocker;

        private Stopwatch timer;
        /// <summary>
        /// Set true before each popup transition and cleared by that transition's end callback; the
        /// coroutine polls it every frame.
        /// </summary>
        private bool locked;

        /// <summary>
        /// Any later copy destroys itself. The first survives scene loads, which keeps its
        /// coroutine alive across the scene switches it triggers.
        /// </summary>
        private void Awake() {
            if (instance != null) {
                Destroy(gameObject);
                return;
            }

            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        public void LoadLevel(string levelName) {
            LogIt.Log(this, "Loading levelName " + levelName);

            // A call made while a load is running is ignored with a warning, not queued.
            if (isLoading) {
                LogIt.Warn("You cannot load multiple levels simultaneously. YOU ARE DOING IT WRONG.");
                return;
            }

            StartCoroutine(LoadLevelCoroutine(levelName));
        }

        private IEnumerator LoadLevelCoroutine(string levelName) {
            timer = new Stopwatch();
            timer.Start();
            isLoading = true;
            locked = true;

            // The handler is subscribed before isOn is set, so an intro that ends at once still
            // releases the lock.
            popup.IntroEndEvent += OnTransitionInEnded;
            popup.isOn = true;

            while (locked) {
                yield return new WaitForEndOfFrame();
            }

            // now the popup is active and iris is fully closed
            yield return new WaitForEndOfFrame();

            PreLoadLevelEvent();

            // unload previous level
            AsyncOperation loadEmptySceneOperation = SceneManager.LoadSceneAsync("EmptyScene");
            // Waits until the empty scene finishes or reports full progress, so the previous level
            // is unloaded before memory is cleared.
            while (!loadEmptySceneOperation.isDone && loadEmptySceneOperation.progress < 1) {
                yield return null;
            }

            // Cleanup runs while only the empty scene is loaded, so assets of the old level are no
            // longer referenced when unused assets are unloaded and garbage is collected.
            TPackManager.clear();

            AssetBundleSystem.Instance.UnloadAllLoadedBundles();

            BackgroundTextureDatabase.RemoveAllTexturesFromMemory();

            Caching.CleanCache();

            AsyncOperation unloadUnusedAssetOperation = Resources.UnloadUnusedAssets();
            while (!unloadUnusedAssetOperation.isDone && unloadUnusedAssetOperation.progress < 1) {
                yield return null;
            }

            System.GC.Collect();

            // Minimap atlases are loaded after the cleanup, so the unloading above cannot discard
            // them.
            if (MinimapEventManager.isActive) { // load atlases if there is a minimap
                yield return LannodexMinimapEventService.Instance.LoadAtlasesBeforeMinimapEvent(levelName);
            }

            // load the new level
            var asyncOperation = SceneManager.LoadSceneAsync(levelName);

            while (!asyncOperation.isDone && asyncOperation.progress < 1) {
                yield return null;
            }

            // Re-armed for the outro, because the intro callback has already cleared it.
            locked = true;

            popup.OutroEndEvent += OnTransitionOutEnded;
            popup.isOn = false;

            while (locked) {
                yield return new WaitForEndOfFrame();
            }

            // now the popup is done
            yield return new WaitForEndOfFrame();

            // Cleared only after the outro ends, so a new LoadLevel cannot start during the
            // closing transition.
            isLoading = false;

            timer.Stop();
            // The funnel event fires only for the gameplay scene, while load time tracking ends
            // for every load.
            if (levelName == "LannodexGameplay") {
                Sony.Analytics.Funnel_event(FunnelEvents.GAMEPLAY_SCREEN_LOADED);
            }
            Sony.Analytics.EndTrackLoadTime();
            LogIt.Log("Scene Loading Time in ms (milliseconds) : " + timer.ElapsedMilliseconds);
        }

        #region popup callbacks
        /// <summary>
        /// Each callback removes itself, so it releases the lock only once per transition.
        /// </summary>
        private void OnTransitionInEnded(IPopup obj) {
            popup.IntroEndEvent -= OnTransitionInEnded;
            locked = false;
        }

        private void OnTransitionOutEnded(IPopup obj) {
            popup.OutroEndEvent -= OnTransitionOutEnded;
            locked = false;
        }
        #endregion
    }
}
