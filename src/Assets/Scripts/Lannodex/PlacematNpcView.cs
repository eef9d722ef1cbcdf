/*
 * Shows one NPC on a placemat: it loads the NPC's animation, lets the player drag it around, shows
 * a store button on a quick tap, and plays a jump-and-shrink animation when the NPC is stored.
 * View-model state arrives through RefreshView and RefreshProperty, which route it to the Update
 * methods; those push it onto the animation controller. Drag handlers write the new position and
 * the picked-up state back into the view model. The static s_selectedNpc is shared by all
 * instances so that only the last tapped NPC keeps its store icon. OnBeginDrag must compute
 * m_viewportOffset before OnDrag uses it, and m_isAnimLoaded blocks input until the grow tween has
 * finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using QuameVio.BubbleShooter;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
/// <summary>
/// Implements Unity's pointer and drag handler interfaces so the EventSystem sends press, release
/// and drag events on this object straight to these methods.
/// </summary>
public class PlacematNpcView : BaseView<IPlacematNpcViewModel>,
    UnityEngine.EventSystems.IBeginDragHandler, UnityEngine.EventSystems.IDragHandler,
    UnityEngine.EventSystems.IEndDragHandler, UnityEngine.EventSystems.IPointerDownHandler,
    UnityEngine.EventSystems.IPointerUpHandler
{
    public RectTransform rectTransform { get; private set; }

    /// <summary>
    /// Length in seconds of the tap window that opens on pointer down. A release inside it counts
    /// as a tap; once it has passed, a release anywhere hides the store icon.
    /// </summary>
    public float tapTime = 0.4f;

    [SerializeField] CoinBag m_coinBagPrefab;
    [SerializeField][FormerlySerializedAs("m_giftPlacement")] Transform m_coinBagParent;
    [SerializeField] MivilinDatabase m_mivilinDatabase;
    [SerializeField] Transform m_npcAnimParentTransform;
    [SerializeField] RectTransform m_blobShadow;
    [SerializeField] GameObject m_storeIconObject;
    [SerializeField] Button m_storeButton;
    [SerializeField] private AudioClip m_npcStoredAudioClip;
    [SerializeField] Color m_originalColor = Color.white;
    [SerializeField] private Color m_cantPlaceColor;
    
    /// <summary>
    /// Shared by every instance. Update on each other NPC sees that it is not the selected one and
    /// hides its own store icon.
    /// </summary>
    private static PlacematNpcView s_selectedNpc;
    /// <summary>
    /// Set to Time.time + tapTime in OnPointerDown. With a press at t=10 and tapTime 0.4 this is
    /// 10.4, so a release at 10.2 counts as a tap and one at 11 does not.
    /// </summary>
    private float m_tapEndTime;
    /// <summary>
    /// Stays false from the start of a load until the grow tween completes, so drags and taps
    /// during that time are ignored.
    /// </summary>
    private bool m_isAnimLoaded;
    /// <summary>
    /// Both coin bag renderer arrays stay null until SpawnCoinBag caches them, and SetSortingOrder
    /// skips them while they are null.
    /// </summary>
    private Canvas[] m_coinbagRenderers = null;
    private ParticleSystemRenderer[] m_coinbagParticleSystemRenderers = null;
    /// <summary>
    /// Viewport-space gap between the NPC and the pointer at drag start, so the NPC keeps its grab
    /// point instead of snapping its centre to the finger.
    /// </summary>
    private Vector2 m_viewportOffset;
    private CollectNpcAnimController m_animController;
    private Vector3 m_originalAnimScale;
    /// <summary>
    /// Captured in Awake so ShrinkRoutine can restore the shadow after GrowRoutine has scaled it to
    /// zero.
    /// </summary>
    private Vector3 m_originalBlobScale;
    string m_npcTypeId;
    CollectionNpcAnimationLoader animLoader;
    private CoinBag m_coinBag;
    
    /// <summary>
    /// True while we're playing the "shrink away" animation while storing the NPC
    /// </summary>
    public bool IsGettingStored { get; set; }

    /// <summary>
    /// True when this NPC is being dragged by the player.
    /// </summary>
    public bool isDragging { get; private set; }

    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        if (m_blobShadow)
        {
            m_originalBlobScale = m_blobShadow.localScale;
        }
        animLoader = new CollectionNpcAnimationLoader(this);
        // The store icon starts hidden and only OnPointerUp shows it.
        m_storeIconObject.SetActive(false);
    }

    void OnEnable()
    {
        // Paired with the RemoveListener in OnDisable so that disabling and re-enabling the object
        // does not register StoreNpc twice.
        m_storeButton.onClick.AddListener(StoreNpc);
    }

    void OnDisable()
    {
        m_storeButton.onClick.RemoveListener(StoreNpc);
    }

    void Update()
    {
        UpdateStorageButton();
    }

    /// <summary>
    /// Hides the icon in two cases: a touch or mouse release happens after the tap window has
    /// expired, which covers taps elsewhere on screen, or another NPC has become s_selectedNpc.
    /// </summary>
    void UpdateStorageButton()
    {
        bool npcCanBeStored = ViewModel != null && ViewModel.PickUpAndStorageEnabled;
        bool tapLifted = Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended;
        bool mouseLifted = Input.GetMouseButtonUp(0);
        bool placementShouldBeDisabled = m_tapEndTime < Time.time;
        bool iShouldDeactivateMyButtonOpenBecauseSomethingElseIsSelected = s_selectedNpc != this;
        if (((tapLifted || mouseLifted) && placementShouldBeDisabled) || (iShouldDeactivateMyButtonOpenBecauseSomethingElseIsSelected))
        {
            m_storeIconObject.SetActive(false);
        }
    }

    /// <summary>
    /// The setter ignores a repeated value. A null or empty value is stored but loads nothing, so
    /// the old animation stays. Any other value renames the object and restarts loading, and
    /// StopAllCoroutines also cancels any running ScaleRoutine.
    /// </summary>
    string NpcTypeId
    {
        get { return m_npcTypeId; }
        set
        {
            if (m_npcTypeId == value)
            {
                return;
            }
            m_npcTypeId = value;

            if (string.IsNullOrEmpty(NpcTypeId))
            {
                return;
            }

            name = $"PlacematNpc-{NpcTypeId}";
            StopAllCoroutines();
            StartCoroutine(LoadNpcAnimRoutine(m_npcTypeId));
        }
    }

    public IPlacematNpcViewModel DebugViewModel => ViewModel;

    /// <summary>
    /// Loads or reuses an animation controller for the type, then either adopts a different live
    /// controller already held by the view model or parents, scales and grows its own. It ends with
    /// a full RefreshView.
    /// </summary>
    IEnumerator LoadNpcAnimRoutine(string npcTypeId)
    {
        if (string.IsNullOrEmpty(npcTypeId))
        {
            LogIt.Error("PlacematNpc", "LoadNpcAnim received a null or empty npcId");
            yield break;
        }

        // For a decoration the shadow is zeroed and then dropped, so the later m_blobShadow checks
        // in GrowRoutine and ShrinkRoutine skip it.
        if (MivilinDatabase.Instance.GetNpcType(npcTypeId) == NpcType.DECORATION)
        {
            // The end finish scale for our Decorations should be 0, not 1
            m_blobShadow.localScale = Vector3.zero;

            // Also, decorations don't have a blob shadow. We're going to nuke ours.
            m_blobShadow = null;
        }

        // Because we load it and scale it up to 100% afterwards, we want
        // to make sure there isn't a one-frame full-size pop
        // caused by the prefab's default scale being 100%
        m_isAnimLoaded = false;

        // Loads only when no controller exists yet, so a type change after a successful load keeps
        // the current controller.
        if (m_animController == null)
        {
            CollectionNpcAnimationData? npcAnimationData = m_mivilinDatabase.GetAnimData(npcTypeId);
            if (!npcAnimationData.HasValue)
            {
                LogIt.Error(this, "null npcAnimationData");
                yield break;
            }

             var animResourceLoader = animLoader.GetAnimInstanceAsync(npcTypeId, npcAnimationData.Value);
            // Yields the loader object and waits on it before reading anim from it.
            yield return animResourceLoader;

            m_animController = animResourceLoader.anim;
        }

        // In case loading the anim fails.
        if (m_animController == null)
        {
            LogIt.Error("PlacematNpc", "Failed to load anim for " + npcTypeId);
            yield break;
        }

        // If the view model already holds a different, active controller, the newly loaded one is
        // destroyed and the view model's is adopted. m_isAnimLoaded then becomes true at once,
        // with no grow tween.
        if (ViewModel.ExistingAnimController != null && ViewModel.ExistingAnimController.gameObject.activeInHierarchy 
            && ViewModel.ExistingAnimController != m_animController)
        {
            LogIt.Error(this, "Dang it, something snuck in an animation controller when we weren't looking.");

            LogIt.Garth(this, "ViewModel.ExistingAnimController.name: " + ViewModel.ExistingAnimController.name + ", m_animController.name: " + m_animController.name);
            Destroy(m_animController.gameObject);

            // Now we're good to rock.
            m_animController = ViewModel.ExistingAnimController;
            m_isAnimLoaded = true;
        }
        else
        {
            // Otherwise this controller is registered on the view model, which is the value the
            // check above compares against.
            ViewModel.ExistingAnimController = m_animController;

            // The parent is set while keeping the world position, and the local position and scale
            // are then reset so the controller sits exactly at the anim parent's origin.
            m_animController.transform.SetParent(m_npcAnimParentTransform, true);
            m_animController.transform.localPosition = Vector3.zero;
            m_animController.transform.localScale = Vector3.one;

            if (m_animController.ArtScalerRoot != null)
            {
                m_animController.ArtScalerRoot.localPosition = Vector3.zero;
                var animHead = m_animController.ArtScalerRoot;
                // Places the store button 2.5 world units above the art root.
                m_storeButton.transform.position = animHead.transform.position + new Vector3(0, 2.5f, 0);
            }

            SortingLayer sortingLayer = m_animController.GetComponent<SortingLayer>();
            if (sortingLayer != null)
            {
                sortingLayer.sortingLayerName = "BubbleQueueMiddle";
            }

            // We're going to grow the NPC from zero to 100% scale
            // Make it zero scale initially
            if (m_npcAnimParentTransform != null)
            {
                // Starts at a tiny non-zero scale and tweens to 20 over 0.33 s with an
                // overshooting ease. Input is accepted only after OnComplete.
                m_npcAnimParentTransform.localScale = .00001f * Vector3.one;
                m_npcAnimParentTransform.DOScale(20f, .33f)
                    .SetEase(Ease.OutBack)
                    .OnComplete(() => {
                        // And make it visible!
                        m_isAnimLoaded = true;
                    });
            }

            // Make sure layers are ok for UI
            GameObjectExtensions.SetLayerForChildren(gameObject, 0, true);
        }

        // Update anim with the default values.
        RefreshView();
    }

    /// <summary>
    /// Runs on every pointer move. Each call restarts the grow scaling, converts the pointer's
    /// screen position to viewport space plus the grab offset, then to centred canvas units, and
    /// writes the result back to the view model.
    /// </summary>
    public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        m_storeIconObject.SetActive(false);

        if (ViewModel == null || !ViewModel.PickUpAndStorageEnabled || !m_isAnimLoaded || IsGettingStored)
        {
            return;
        }

        if (m_animController == null || m_animController.clickTarget == null || m_animController.clickTarget.canvas == null)
        {
            return;
        }

        isDragging = true;

        StopAllCoroutines();
        GrowRoutine();

        Canvas canvas = m_animController.clickTarget.canvas;
        // Example: on a canvas of 1080x1920, viewport (0.75, 0.5) becomes canvas (270, 0). With a
        // scaler scale of 2 the anchored position is (135, 0).
        Vector2 viewportPosition = (Vector2) canvas.worldCamera.ScreenToViewportPoint(eventData.position) + m_viewportOffset;
        Vector2 canvasPosition = ViewportToCanvas(viewportPosition, canvas);
        var parentScale = ViewModel.ScalerParent.localScale;
        // A zero scaler scale would make the division fail, so the raw canvas position is used
        // instead.
        if (!parentScale.x.Equals(0f))
        {
            rectTransform.anchoredPosition = canvasPosition / ViewModel.ScalerParent.localScale.x;
        }
        else
        {
            rectTransform.anchoredPosition = canvasPosition;
        }

        m_animController.SetSortingLayer("OnTop");

        // Stored in the view model so later placemat position refreshes put the NPC where it was
        // dropped.
        ViewModel.PlacematLocalPosition = transform.localPosition;
    }

    public void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        // Skips the shrink when OnDrag's guards never let the drag start.
        if (!isDragging)
        {
            return;
        }

        StopAllCoroutines();
        ShrinkRoutine();
    }
    
    /// <summary>
    /// Maps viewport 0..1 to -size/2..+size/2 with the origin at the canvas centre. Example: x 0.25
    /// on a width of 1080 gives -270.
    /// </summary>
    static Vector2 ViewportToCanvas(Vector2 viewportPosition, Canvas parentCanvas)
    {
        var canvasRectTransform = parentCanvas.GetComponent<RectTransform>();
        return new Vector2(
            viewportPosition.x * canvasRectTransform.sizeDelta.x - canvasRectTransform.sizeDelta.x * 0.5f,
            viewportPosition.y * canvasRectTransform.sizeDelta.y - canvasRectTransform.sizeDelta.y * 0.5f);
    }

    /// <summary>
    /// Inverse of ViewportToCanvas: -270 on a width of 1080 gives 0.25. With no canvas the input
    /// comes back unchanged.
    /// </summary>
    static Vector2 CanvasToViewport(Vector2 canvasPosition, Canvas parentCanvas)
    {
        if (parentCanvas == null)
        {
            return canvasPosition;
        }

        var canvasRectTransform = parentCanvas.GetComponent<RectTransform>();
        return new Vector2(
            canvasPosition.x / canvasRectTransform.sizeDelta.x + 0.5f,
            canvasPosition.y / canvasRectTransform.sizeDelta.y + 0.5f);
    }

    /// <summary>
    /// IsGettingStored makes position, pickup and walking updates ignore the view model from here
    /// on. If data is found, the NPC jumps toward the decorations or collection tab; without it, it
    /// only scales away. The completion callback raises NpcFinishedStorageAnimation.
    /// </summary>
    void StoreNpc()
    {
        MivilinData tempMivilinData;
        IsGettingStored = true;
        ViewModel.IsWalking = false;
        Transform goToTransform = null;
        bool hasData = m_mivilinDatabase.TryGetData(NpcTypeId, out tempMivilinData);
        if (hasData)
        {
            if (tempMivilinData.npcType == NpcType.DECORATION)
            {
                goToTransform = FindObjectOfType<CollectionPanesController>().GetTransformOfDecorationsTab();
            }
            else
            {
                goToTransform = FindObjectOfType<CollectionPanesController>().GetTransformOfLannodexTab();
            }
        }

        if (goToTransform != null)
        {
            var modifiedTargetPos = goToTransform.position;
            // The landing point is shifted 0.95 world units to the right of the tab's position.
            modifiedTargetPos += new Vector3(0.95f, 0, 0);
            transform.DOJump(modifiedTargetPos, 2f, 1, 1.4f)
                .SetEase(Ease.InQuart);
        }

        // Move above the shop panel, so it shines
        m_animController.SetSortingLayer("OnTop");

        // Grows to 2x over 0.8 s and then shrinks to 0 over 0.7 s. The total of 1.5 s outlasts the
        // 1.4 s jump.
        var seq = DOTween.Sequence();
        seq.Append(transform.DOScale(2,.8f));
        seq.Append(transform.DOScale(0,.7f)
            .SetEase(Ease.InQuart)
            .OnComplete(() => {
                if (goToTransform != null) goToTransform.DOPunchScale(new Vector3(.3f,.3f,.3f),.5f,5,1);
                
                if(m_npcStoredAudioClip) AudioManager.instance.PlaySoundEffect(m_npcStoredAudioClip);

                // The asset bundle is unloaded only when the type's data was found and names one.
                if (hasData && !string.IsNullOrEmpty(tempMivilinData.npcAnimationData.AssetBundleName))
                {
                    AssetBundleSystem.Instance.UnloadAssetBundleManagerIfLoaded(tempMivilinData.npcAnimationData.AssetBundleName);
                }

                // ViewModel will check on this immediately after animation ends
                ViewModel.NpcFinishedStorageAnimation = true;
            }));
        seq.Play();
    }

    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (ViewModel == null || !ViewModel.PickUpAndStorageEnabled || !m_isAnimLoaded)
        {
            return;
        }
        // Starts the tap window. When input is not allowed the old end time stays in place.
        m_tapEndTime = Time.time + tapTime;
    }

    public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (ViewModel == null || !ViewModel.PickUpAndStorageEnabled || !m_isAnimLoaded || IsGettingStored)
        {
            return;
        }
        
        // The icon appears only for a quick release that is not part of a drag and only while it
        // is not already shown, so repeated taps do not replay the pop-in.
        if (isDragging || eventData.dragging || Time.time >= m_tapEndTime || m_storeIconObject.activeSelf)
        {
            return;
        }

        // if there's more than one finger on the screen don't show the pop up
        if (Input.touchCount != 1)
        {
            return;
        }
        
        // The coin bag tap event fires only when the bag holds coins.
        if(m_coinBag != null && m_coinBag.coinCount > 0) m_coinBag.CallTapEvent();

        m_storeIconObject.SetActive(true);
        m_storeButton.transform.localScale = Vector3.zero;
        // The button pops in from zero to full scale over 0.4 s.
        m_storeButton.transform.DOScale(1f, 0.4f).SetEase(Ease.OutBack);

        // Becoming the selected NPC makes every other instance's Update hide its icon.
        s_selectedNpc = this;
    }

    /// <summary>
    /// Performs only null checks and calculation; isDragging stays unchanged until OnDrag passes
    /// its own guards.
    /// </summary>
    public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
    {
        if (LoadingScreen.isLoading)
        {
            return;
        }
        
        if (!m_isAnimLoaded)
        {
            return;
        }

        if (ViewModel == null || !ViewModel.PickUpAndStorageEnabled || IsGettingStored)
        {
            return;
        }

        if (ViewModel.ScalerParent == null)
        {
            LogIt.Error(this, "null scalerParent");
            return;
        }

        if (rectTransform == null)
        {
            LogIt.Error(this, "null rectTransform");
            return;
        }

        if (m_animController == null || m_animController.clickTarget == null)
        {
            LogIt.Error(this, "missing clickTarget");
            return;
        }

        if (m_animController.clickTarget.canvas == null || m_animController.clickTarget.canvas.worldCamera == null)
        {
            LogIt.Error(this, "missing canvas or camera");
            return;
        }

        if (eventData == null)
        {
            LogIt.Error(this, "null eventData");
            return;
        }

        // We've tested our variety of nulls. Free to use now.
        Vector2 canvasPosition = CanvasToViewport(ViewModel.ScalerParent.localScale.x * rectTransform.anchoredPosition, m_animController.clickTarget.canvas);
        
        Vector2 pointerPosition = m_animController.clickTarget.canvas.worldCamera.ScreenToViewportPoint(eventData.position);
        // With the NPC at viewport 0.75 and the pointer at 0.7, the offset is 0.05, which OnDrag
        // adds back to every pointer position.
        m_viewportOffset = canvasPosition - pointerPosition;
    }

    /// <summary>
    /// Eases the scale each frame along an ease-out-quad curve, waits one more frame, then snaps to
    /// the exact target. With totalTime zero or less the loop is skipped.
    /// </summary>
    IEnumerator ScaleRoutine(Transform toScale, Vector3 targetScale, float totalTime) {
        var startScale = toScale.localScale;
        var elapsedTime = 0f;        
        
        while (elapsedTime < totalTime)
        {
            elapsedTime += Time.deltaTime;
            float lerpValue = Interpolate.EaseOutQuad(0f, 1f, elapsedTime, totalTime);
            toScale.localScale = Vector3.Lerp(startScale, targetScale, lerpValue);
            yield return null;
        }

        yield return null;
        toScale.localScale = targetScale;
    }

    /// <summary>
    /// Runs in the same frame, not as a coroutine. It marks the NPC as picked up, shrinks the
    /// shadow to zero, and scales the art root to 1.25 in x and y. DOKill stops tweens from
    /// stacking across repeated OnDrag calls.
    /// </summary>
    private void GrowRoutine()
    {
        ViewModel.IsPickedUp = true;
        var blobTarget = new Vector3(0,0,0);
        if (m_blobShadow)
        { 
            StartCoroutine(ScaleRoutine(m_blobShadow, blobTarget, .33f));   
        }
        if(m_animController.ArtScalerRoot != null)
        {
            m_animController.ArtScalerRoot.DOKill();
            var pickedUpTarget = new Vector3(1.25f, 1.25f, 1f);
            m_animController.ArtScalerRoot.DOScale(pickedUpTarget, .33f);
        }
    }

    /// <summary>
    /// Reverses GrowRoutine over 0.25 s, restoring the shadow's original scale and the art root's
    /// unit scale, and then clears both the drag state and the pickup state.
    /// </summary>
    private void ShrinkRoutine()
    {
        if (m_animController == null)
        {
            return;
        }

        var blobTarget = m_originalBlobScale;
        if (m_blobShadow)
        {
            StartCoroutine(ScaleRoutine(m_blobShadow, blobTarget, .25f));
        }

        // Presumes m_animController exists. Test for that.
        if (m_animController != null && m_animController.ArtScalerRoot != null)
        { 
            m_animController.ArtScalerRoot.DOKill();
            var pickedUpTarget = new Vector3(1f, 1f, 1f);
            m_animController.ArtScalerRoot.DOScale(pickedUpTarget, .25f);
        }

        isDragging = false;
        ViewModel.IsPickedUp = false;
    }

    /// <summary>
    /// Particle renderers get one less than the order so they draw behind the coin bag canvases.
    /// </summary>
    public void SetSortingOrder(int order)
    {
        if (m_animController != null)
        {
            m_animController.SetSortingOrder(order);
        }
        
        if (m_coinbagRenderers != null)
        {
            foreach (var coinCanvas in m_coinbagRenderers)
            {
                coinCanvas.sortingOrder = order;
            }    
        }

        if (m_coinbagParticleSystemRenderers != null)
        {
            foreach (var particleRenderer in m_coinbagParticleSystemRenderers)
            {
                particleRenderer.sortingOrder = order - 1;
            }    
        }
    }

    private void CacheCoinbagRenderers()
    {
        // Passing true also collects inactive children, so renderers that are currently hidden are
        // sorted as well.
        m_coinbagRenderers = m_coinBagParent.GetComponentsInChildren<Canvas>(true);
        m_coinbagParticleSystemRenderers = m_coinBagParent.GetComponentsInChildren<ParticleSystemRenderer>(true);
    }

    /// <summary>
    /// When the app pauses with the NPC held, this drops it so it does not stay enlarged. Resuming
    /// does nothing.
    /// </summary>
    void OnApplicationPause(bool paused)
    {
        if (!paused)
        {
            return;
        }

        if (m_animController != null && m_animController.pickedUp)
        {
            ShrinkRoutine();
        }
    }

    /// <summary>
    /// The controller is adopted first so the later updates have a target. UpdateNpcTypeId may
    /// start a load whose routine calls RefreshView again once it finishes.
    /// </summary>
    protected override void RefreshView()
    {
        UpdateExistingAnimController();
        UpdateNpcTypeId();
        SpawnCoinBag();
        UpdatePlacematPosition();
        UpdateDirection();
        UpdateWalking();
        UpdateIsPickedUp();
        UpdateColor();
        TriggerWave();
    }

    void UpdateDirection()
    {
        if (m_animController != null)
        {
            m_animController.Direction = ViewModel != null ? ViewModel.Direction : Vector2.zero;
        }
    }

    /// <summary>
    /// Routes a single changed view-model property to its update. The listed bookkeeping keys are
    /// ignored on purpose, and any unknown key is logged.
    /// </summary>
    protected override void RefreshProperty(string key)
    {
        switch (key)
        {
            case nameof(ViewModel.IsWalking):
                {
                    UpdateWalking();
                    break;
                }
            case nameof(ViewModel.Direction):
                {
                    UpdateDirection();
                    break;
                }
            case nameof(ViewModel.ShouldWave):
                {
                    TriggerWave();
                    break;
                }
            case nameof(ViewModel.RequestSpawnCoinBagAsync):
                {
                    SpawnCoinBag();
                    break;
                }
            case "PlacematPosition":
                {
                    UpdatePlacematPosition();
                    break;
                }
            case nameof(ViewModel.NpcTypeId):
                {
                    UpdateNpcTypeId();
                    break;
                }
            case nameof(ViewModel.IsPickedUp):
                {
                    UpdateIsPickedUp();
                    break;
                }
            case nameof(ViewModel.ExistingAnimController):
                {
                    UpdateExistingAnimController();
                    break;
                }
            case nameof(IPlacematNpcViewModel.TriggerDestroy):
                {
                    DestroySelf();
                    break;
                }

            // Several of these can generally be ignored
            case nameof(IPlacematNpcViewModel.EarliestWalkTime):
            case nameof(IPlacematNpcViewModel.TilePosition):
            case nameof(IPlacematNpcViewModel.TargetTilePosition):
            case nameof(IPlacematNpcViewModel.NpcFinishedStorageAnimation):
                break;
            case "BlockedFromDropped":
                {
                    UpdateColor();
                    break;
                }
            default:
                {
                    LogIt.Error(this, "Not Implemented for key " + key);
                    break;
                }
        }
    }

    private void UpdateColor()
    {
        if (m_animController == null)
        {
            return;
        }

        // The NPC is tinted with the can't-place colour while dropping is blocked, and uses its
        // original colour otherwise.
        Color color = ViewModel.BlockedFromDropping ? m_cantPlaceColor : m_originalColor;
        m_animController.SetColor(color);
    }

    private void DestroySelf()
    {
        Destroy(gameObject);
    }

    private void UpdateExistingAnimController()
    {
        // Only fills an empty slot, so an already loaded controller is never replaced here.
        if (m_animController == null)
        {
            m_animController = ViewModel != null ? ViewModel.ExistingAnimController : null;
        }
    }

    private void UpdateIsPickedUp()
    {
        // Check if NPC isn't getting stored, because we have to stop animation after it is.
        if (IsGettingStored)
        {
            return;
        }

        // Pushing the pickup state also resets the sorting layer to Default, which undoes OnDrag's
        // OnTop.
        if (m_animController != null)
        {
            m_animController.pickedUp = ViewModel.IsPickedUp;
            m_animController.SetSortingLayer("Default");
        }
    }

    void UpdateNpcTypeId()
    {
        NpcTypeId = ViewModel != null ? ViewModel.NpcTypeId : null;
    }

    void UpdatePlacematPosition()
    {
        // Skipped while storing so the jump tween is not overwritten.
        if (ViewModel == null || IsGettingStored)
        {
            return;
        }
        transform.localPosition = ViewModel.PlacematLocalPosition;
    }

    void SpawnCoinBag()
    {
        // The callback is used at most once: it is invoked with the new bag, or with null when
        // there is no prefab, and then cleared, so repeated refreshes do not spawn more bags.
        if (ViewModel.RequestSpawnCoinBagAsync == null) // this method should only get called again when IsIdle toggles to true.
        {
            return;
        }

        if (m_coinBagPrefab == null)
        {
            LogIt.Error(this, "Cannot SpawnCoinBag. Null m_coinBagPrefab");
            ViewModel.RequestSpawnCoinBagAsync.Invoke(null);
            ViewModel.RequestSpawnCoinBagAsync = null;
            return;
        }

        m_coinBag = Instantiate(m_coinBagPrefab, m_coinBagParent);
        if (m_coinBag == null)
        {
            Debug.LogError("freshBag is null");
        }
        else
        {
            m_coinBag.transform.localPosition = Vector3.zero;
            // New bags sit at the parent's origin at 0.75 scale.
            m_coinBag.transform.localScale = new Vector3(.75f, .75f, .75f);
        }

        ViewModel.RequestSpawnCoinBagAsync.Invoke(m_coinBag);
        ViewModel.RequestSpawnCoinBagAsync = null;

        // Runs after spawning so SetSortingOrder reaches the new bag's renderers.
        CacheCoinbagRenderers();
    }

    /// <summary>
    /// Works as a one-shot: the flag is cleared even when there is no controller to wave.
    /// </summary>
    void TriggerWave() 
    {
        if (ViewModel == null)
        {
            LogIt.Error(this, "TriggerWave has a null ViewModel. How can this happen?");
            return;
        }

        if (!ViewModel.ShouldWave)
        { 
            return;
        }

        if (m_animController != null)
        {
            m_animController.Wave();
        }

        // Don't do this again.
        ViewModel.ShouldWave = false;
    }

    void UpdateWalking()
    {
        if (m_animController != null)
        {
            // Walking is forced off while storing, whatever the view model says.
            m_animController.IsWalking = !IsGettingStored && ViewModel != null && ViewModel.IsWalking;
        }
    }
}
}
