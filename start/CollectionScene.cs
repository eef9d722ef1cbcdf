// The "Collection" scene (the collection map): what the Editor's scene held. The services and databases, the
// background and placemat, the HUD, the panes, the coin bags, the collection controller and its two PlayMaker FSMs
// ("FSM" and "Npc Unlock Dialogue FSM", each with CollectionFsmReferences), graphs built from the game's own
// collection actions in the order the code implies. Its popups: CollectionPopups.
using System;
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lannodex.Start
{
    /// <summary>
    /// Builds the Collection scene and its prefabs in code. Nearly every serialized field is named
    /// as a string in Make.Set, so the compiler cannot catch a renamed private field; a mismatch
    /// can only show up at run time.
    /// </summary>
    public static class CollectionScene
    {
        /// <summary>
        /// The key the scene builder is registered under in Register.
        /// </summary>
        public const string Name = "Collection";

        /// <summary>
        /// Registers Build and one factory per prefab path. The factories run only when their path
        /// is loaded, and these are the same paths that Build and the other factories later pass to
        /// Resources.Load. Register must therefore run before the scene is built.
        /// </summary>
        public static void Register()
        {
            StandIn.Host.RegisterScene(Name, Build);
            StandIn.Host.RegisterPrefab("Collection/CoinCountHud", () =>
            {
                GameObject go = Make.Object("CoinCountHud", null, typeof(RectTransform), typeof(UITextInteger), typeof(CoinCountHud));
                // The HUD's counter is the UITextInteger on its own object, not on a child.
                Make.Set(go.GetComponent<CoinCountHud>(), "m_coinCountText", go.GetComponent<UITextInteger>());
                return go;
            });
            StandIn.Host.RegisterPrefab("SpineFiles/CollectionMivilinPrefab", () =>
            {
                GameObject go = Make.Object("CollectionMivilin", null, typeof(RectTransform), typeof(CollectNpcAnimController));
                // The Spine skeleton and the click target are child objects that the animation
                // controller reaches through its fields.
                Make.Set(go.GetComponent<CollectNpcAnimController>(), "m_skeletonAnimator", Make.Object("Skeleton", go.transform, typeof(MeshRenderer), typeof(Spine.Unity.SkeletonAnimator)).GetComponent<Spine.Unity.SkeletonAnimator>());
                Make.Set(go.GetComponent<CollectNpcAnimController>(), "m_clickTarget", Make.Object("ClickTarget", go.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
                return go;
            });
            StandIn.Host.RegisterPrefab("Collection/NpcItemView", () =>
            {
                GameObject go = Make.Object("NpcItemView", null, typeof(RectTransform), typeof(NpcItemView));
                // The view keeps a reference to its own RectTransform.
                Make.Set(go.GetComponent<NpcItemView>(), "m_rectTransform", go.GetComponent<RectTransform>());
                // hidden until the item shows a stored character (UnlockItem); a locked item never shows it
                GameObject place = Make.Object("m_placeButton", go.transform, typeof(RectTransform), typeof(Image), typeof(Button));
                place.SetActive(false);
                Make.Set(go.GetComponent<NpcItemView>(), "m_placeButton", place.GetComponent<Button>());
                return go;
            });
            // Each lambda captures toolTip. A C# foreach gives every iteration its own variable,
            // so each of the three factories builds the object with its own name.
            foreach (string toolTip in new[] { "MaxMivilinText", "DecorationTabLockedText", "Text" })   // "Text": the minimap's locked level
            {
                StandIn.Host.RegisterPrefab("Collection/" + toolTip, () =>
                {
                    GameObject go = Make.Object(toolTip, null, typeof(RectTransform), typeof(QuameVio.ToolTips.ToolTipText));
                    // The child carries both a Text and the localizer, and the tool tip's field
                    // points at the localizer.
                    go.GetComponent<QuameVio.ToolTips.ToolTipText>().toolTipText = Make.Object("Text", go.transform, typeof(RectTransform), typeof(Text), typeof(QuameVio.Frameworks.Localization.TextWithFieldLocalizer)).GetComponent<QuameVio.Frameworks.Localization.TextWithFieldLocalizer>();
                    return go;
                });
            }
            StandIn.Host.RegisterPrefab("Collection/LocationItemView", () =>
            {
                GameObject go = Make.Object("LocationItemView", null, typeof(RectTransform), typeof(LocationItemView));
                // m_thumbnailImages is an array; it gets a single thumbnail here.
                Make.Set(go.GetComponent<LocationItemView>(), "m_thumbnailImages", new[] { Make.Object("Thumbnail", go.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>() });
                Make.Set(go.GetComponent<LocationItemView>(), "m_prettyNameLocalizer", Make.Object("Name", go.transform, typeof(RectTransform), typeof(Text), typeof(QuameVio.Frameworks.Localization.UITextLocalizer)).GetComponent<QuameVio.Frameworks.Localization.UITextLocalizer>());
                return go;
            });
            StandIn.Host.RegisterPrefab("Collection/PlacematNpcView", () =>
            {
                GameObject go = Make.Object("PlacematNpcView", null, typeof(RectTransform), typeof(Image), typeof(PlacematNpcView));
                // This factory runs only when PlacematNpcView is loaded, and by then the CoinBag
                // factory registered below exists as well.
                Make.Set(go.GetComponent<PlacematNpcView>(), "m_coinBagPrefab", Resources.Load<CoinBag>("Collection/CoinBag"));
                Make.Set(go.GetComponent<PlacematNpcView>(), "m_mivilinDatabase", Resources.Load<MivilinDatabase>("NpcDatabase"));
                go.AddComponent<PlacematNpcViewModelDebug>();   // its view model's values in the inspector
                return go;
            });
            StandIn.Host.RegisterPrefab("Collection/CoinBag", () =>
            {
                GameObject go = Make.Object("CoinBag", null, typeof(RectTransform), typeof(Image), typeof(Button), typeof(CoinBag));
                // The button's click is wired to CallTapEvent when the prefab is built, so every
                // bag instance arrives already tappable.
                go.GetComponent<Button>().onClick.AddListener(go.GetComponent<CoinBag>().CallTapEvent);
                return go;
            });
            StandIn.Host.RegisterPrefab("Collection/BagCoin", () => Make.Object("BagCoin", null, typeof(RectTransform), typeof(Image), typeof(CoinBagCoin)));
            StandIn.Host.RegisterPrefab("Collection/FtueDownArrow", () => Make.Object("FtueDownArrow", null, typeof(RectTransform)));
            // The scene's popups are registered together with the scene, so they are available
            // whenever it loads.
            CollectionPopups.Register();
            EventsPopups.Register();
        }

        /// <summary>
        /// Creates the scene's objects in dependency order: databases, camera and services, then
        /// the canvas, placemat, HUD, panes, coin bags and finally the controller. Later objects
        /// take references to earlier ones. The two FSM graphs are built last, once every component
        /// that CollectionFsmReferences points to exists.
        /// </summary>
        internal static void Build()
        {
            // Each database is loaded once here and the same asset is handed to every component
            // that needs it.
            MissionDatabase missions = Resources.Load<MissionDatabase>("MissionDatabase");
            MivilinDatabase npcs = Resources.Load<MivilinDatabase>("NpcDatabase");
            CinematicDatabase cinematics = Resources.Load<CinematicDatabase>("CinematicDatabase");
            IconDatabase icons = Resources.Load<IconDatabase>("IconDatabase");
            BoosterDatabase boosters = Resources.Load<BoosterDatabase>("BoosterDatabase");

            // The canvas's worldCamera is set to this camera further down.
            Camera camera = Make.Object("Main Camera", null, typeof(Camera)).GetComponent<Camera>();
            Make.Object("EventSystem", null, typeof(EventSystem));

            // services
            GameObject services = Make.Object("Services");
            var missionService = Make.Object("MissionService", services.transform).AddComponent<MissionService>();
            Make.Set(missionService, "m_missionDatabase", missions);
            var heartService = Make.Object("HeartService", services.transform).AddComponent<HeartService>();
            var inventory = Make.Object("MivilinInventory", services.transform).AddComponent<MivilinInventory>();
            var papaQuestService = Make.Object("PapaQuestService", services.transform).AddComponent<PapaQuestService>();
            Make.Set(papaQuestService, "m_iconDatabase", icons);
            // A single MivilinInventory serves as the coin inventory for the quest service, the
            // seasonal event HUD, the HUD manager and the coin bags.
            Make.Set(papaQuestService, "m_coinInventory", inventory);
            // Kept in a local variable because the FSM references component below needs it.
            var dailyGiftReloader = Make.Object("ReloadOnNewDailyGift", services.transform).AddComponent<ReloadOnNewDailyGift>();
            ServicesScene.ZendeskUI(services.transform);
            Make.Object("LannodexSpineBuilder", services.transform, typeof(LannodexSpineBuilder));
            Make.Object("TransactionalManager", services.transform, typeof(TransactionalManager));
            Make.Object("CoroutineRunner", services.transform, typeof(CoroutineRunner));
            GameObject video = Make.Object("RewardedVideoAttachment", services.transform, typeof(RewardedVideoAttachment));
            // The rewarded video attachment's default parent is the services object.
            Make.Set(video.GetComponent<RewardedVideoAttachment>(), "defaultParent", services.transform);
            var toolTips = Make.Object("ToolTipService", services.transform, typeof(RectTransform)).AddComponent<QuameVio.ToolTips.ToolTipService>();
            // Only the two collection tool tips are listed here; the "Text" tool tip registered in
            // Register is not in this list.
            Make.Set(toolTips, "m_toolTipPrefabs", new System.Collections.Generic.List<QuameVio.ToolTips.ToolTipBase> { Resources.Load<QuameVio.ToolTips.ToolTipText>("Collection/MaxMivilinText"), Resources.Load<QuameVio.ToolTips.ToolTipText>("Collection/DecorationTabLockedText") });

            GameObject canvas = Make.Object("Canvas", null, typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
            canvas.GetComponent<Canvas>().worldCamera = camera;

            // background and placemat
            GameObject background = Make.Object("Background", canvas.transform, typeof(RectTransform));
            // The view model and view share the background object, and the view is given its view
            // model explicitly.
            var collectionViewModel = background.AddComponent<CollectionViewModel>();
            var collectionView = background.AddComponent<CollectionView>();
            Make.Set(collectionView, "m_viewModel", collectionViewModel);
            Make.Set(collectionView, "m_backgroundRawImage", Make.Object("BackgroundImage", background.transform, typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>());
            // The blackout image is a child of the canvas, not of the background, so it is not
            // nested under the background.
            Make.Set(collectionView, "m_blackoutImage", Make.Object("Blackout", canvas.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());

            // The placemat's view model is shared by the collection view model, the HUD, the coin
            // bags and both FSMs.
            PlacematViewModel placematViewModel = Placemat(canvas.transform);
            Make.Set(collectionViewModel, "m_placematViewModel", placematViewModel);

            // HUD
            GameObject hudObject = Make.Object("Hud", canvas.transform, typeof(RectTransform));
            var hud = hudObject.AddComponent<CollectionHudManager>();
            // An empty anchor. The coin count HUD is spawned under it, and both the rewards
            // sequence and the coin bags use it as the target for their coins.
            GameObject coins = Make.Object("Coins", hudObject.transform, typeof(RectTransform));
            var heartCounter = Make.Object("HeartCounter", hudObject.transform, typeof(RectTransform)).AddComponent<HeartCounter>();
            Make.Set(heartCounter, "m_heartService", heartService);
            var playButtonHud = Make.Object("PlayButtonHud", hudObject.transform, typeof(RectTransform)).AddComponent<PlayButtonHud>();
            // An empty array, so the play button HUD gets no extra components to consult.
            Make.Set(playButtonHud, "m_isPlayOkComponents", new MonoBehaviour[0]);
            var missionGoalHud = Make.Object("MissionGoalHud", hudObject.transform, typeof(RectTransform)).AddComponent<MissionGoalHud>();
            // Make.Set returns the component it was given, so the calls can be nested: the Level
            // text's localizer first gets m_id "Level" and is then stored in the mission goal HUD.
            Make.Set(missionGoalHud, "m_stringFormattedLocalizer", Make.Set(Make.Object("Level", missionGoalHud.transform, typeof(RectTransform), typeof(Text), typeof(QuameVio.Frameworks.Localization.StringFormattedUITextLocalizer)).GetComponent<QuameVio.Frameworks.Localization.StringFormattedUITextLocalizer>(), "m_id", "Level"));
            var missionCompleteHud = Make.Object("MissionCompleteHud", hudObject.transform, typeof(RectTransform)).AddComponent<MissionCompleteHud>();
            var papaQuestHud = Make.Object("PapaQuestHud", hudObject.transform, typeof(RectTransform)).AddComponent<PapaQuestHUD>();
            Make.Set(papaQuestHud, "m_papaQuestService", papaQuestService);
            Make.Set(papaQuestHud, "m_hudManager", hud);
            var seasonalEventHud = Make.Object("SeasonalEventHud", hudObject.transform, typeof(RectTransform)).AddComponent<SeasonalEventHUD>();
            Make.Set(seasonalEventHud, "m_coinInventory", inventory);
            Make.Set(seasonalEventHud, "m_hudManager", hud);
            Make.Set(seasonalEventHud, "m_progressMeter", Make.Object("m_progressMeter", seasonalEventHud.transform, typeof(RectTransform), typeof(Image), typeof(ImageFillMeter)).GetComponent<ImageFillMeter>());
            var challengeModeHud = Make.Object("ChallengeModeHud", hudObject.transform, typeof(RectTransform)).AddComponent<ChallengeModeHUD>();
            Make.Set(challengeModeHud, "m_collectionHud", hud);
            var minimapHud = Make.Object("MinimapEventHud", hudObject.transform, typeof(RectTransform)).AddComponent<LannodexMinimapEventHUD>();
            Make.Set(minimapHud, "m_hudManager", hud);
            var rewardsSequenceHud = Make.Object("RewardsSequenceHud", hudObject.transform, typeof(RectTransform)).AddComponent<RewardsSequenceHud>();
            Make.Set(rewardsSequenceHud, "m_coinTarget", coins.transform);
            Make.Set(rewardsSequenceHud, "m_heartTarget", heartCounter.transform);
            Make.Set(rewardsSequenceHud, "m_hudManager", hud);
            // The sale button that is returned is handed on to the FSM references below.
            var saleButton = ServicesScene.LocationSaleButton(hudObject.transform);
            // The arrows are created here but wired only after the controller exists.
            GameObject leftArrow = Make.Object("LeftArrow", hudObject.transform, typeof(RectTransform), typeof(Image), typeof(Button));
            GameObject rightArrow = Make.Object("RightArrow", hudObject.transform, typeof(RectTransform), typeof(Image), typeof(Button));

            GameObject settingsButton = Make.Object("SettingsButton", hudObject.transform, typeof(RectTransform), typeof(Image), typeof(Button));
            // The settings button calls the HUD manager directly.
            settingsButton.GetComponent<Button>().onClick.AddListener(hud.OpenSettingsPopup);
            ServicesScene.Collection(hudObject);
            Make.Set(hud, "m_inventory", inventory);
            Make.Set(hud, "m_heartService", heartService);
            Make.Set(hud, "m_coinCountPrefab", Resources.Load<CoinCountHud>("Collection/CoinCountHud"));
            Make.Set(hud, "m_coinCountParent", coins.transform);
            Make.Set(hud, "m_heartCounter", heartCounter);
            Make.Set(hud, "m_playButtonHud", playButtonHud);
            Make.Set(hud, "m_papapQuestHud", papaQuestHud);
            Make.Set(hud, "m_missionGoalHud", missionGoalHud);
            Make.Set(hud, "m_missionCompleteHud", missionCompleteHud);
            Make.Set(hud, "m_missionService", missionService);
            Make.Set(hud, "m_seasonalEventHud", seasonalEventHud);
            Make.Set(hud, "m_challengeModeHud", challengeModeHud);
            Make.Set(hud, "m_minimapHud", minimapHud);
            Make.Set(hud, "m_rewardSequenceHud", rewardsSequenceHud);
            Make.Set(hud, "m_iconDatabase", icons);
            Make.Set(hud, "m_mivilinDatabase", npcs);
            Make.Set(hud, "m_placematViewModel", placematViewModel);
            // Placemat puts the ScrollRect on the same object as its view model, so GetComponent
            // finds it there.
            Make.Set(hud, "m_placematScrollView", placematViewModel.GetComponent<ScrollRect>());
            Make.Set(hud, "m_graphicRaycaster", canvas.GetComponent<GraphicRaycaster>());

            // panes (the journal): LocationsPaneView starts active, its Start hides it
            GameObject panesObject = Make.Object("Panes", canvas.transform, typeof(RectTransform), typeof(Animator));
            var panes = panesObject.AddComponent<CollectionPanesController>();
            var lannodexPane = Make.Object("LannodexPane", panesObject.transform, typeof(RectTransform)).AddComponent<LannodexPaneView>();
            var decorationsPane = Make.Object("DecorationsPane", panesObject.transform, typeof(RectTransform)).AddComponent<DecorationsPaneView>();
            // The locations pane starts active here (see the note above).
            var locationsPane = Make.Object("LocationsPane", panesObject.transform, typeof(RectTransform)).AddComponent<LocationsPaneView>();
            var missionPane = Make.Object("MissionPane", panesObject.transform, typeof(RectTransform)).AddComponent<MissionPaneView>();
            // Only the lannodex and decorations panes get a scroll view with a grid as its
            // content; the locations and mission panes get none.
            foreach (Component pane in new Component[] { lannodexPane, decorationsPane })
            {
                GameObject scroll = Make.Object("ScrollView", pane.transform, typeof(RectTransform), typeof(ScrollRect));
                GameObject grid = Make.Object("Grid", scroll.transform, typeof(RectTransform));
                scroll.GetComponent<ScrollRect>().content = grid.GetComponent<RectTransform>();
                Make.Set(pane, "scrollRect", scroll.GetComponent<ScrollRect>());
                Make.Set(pane, "m_gridParent", grid.GetComponent<RectTransform>());
            }
            Make.Set(decorationsPane, "m_decorationDetailView", Make.Object("DecorationDetail", decorationsPane.transform, typeof(RectTransform), typeof(DecorationDetailView)).GetComponent<DecorationDetailView>());
            GameObject tabsScroll = Make.Object("TabsScrollView", decorationsPane.transform, typeof(RectTransform), typeof(ScrollRect));
            // The viewport is created first so that the content can be parented under it.
            tabsScroll.GetComponent<ScrollRect>().viewport = Make.Object("Viewport", tabsScroll.transform, typeof(RectTransform)).GetComponent<RectTransform>();
            tabsScroll.GetComponent<ScrollRect>().content = Make.Object("Content", tabsScroll.GetComponent<ScrollRect>().viewport, typeof(RectTransform)).GetComponent<RectTransform>();
            Make.Set(decorationsPane, "m_bottomScrollRect", tabsScroll.GetComponent<ScrollRect>());
            // The decorations pane gets one sub-tab for each of the three location ids, built
            // through reflection by DecorationTabs.
            Make.Set(decorationsPane, "m_locationDecorationUIObjects", DecorationTabs(decorationsPane, "villageLocation", "forestLocation", "winterLocation"));
            // the decorations purchase FTUE (DecorationPurchaseFTUEAction): the object with its button over the tab, and the
            // pane's fake purchase button over the detail view's; both hidden until the FTUE shows them
            GameObject ftuePurchase = Make.Object("m_FTUEPurchase_DecorationObject", panesObject.transform, typeof(RectTransform));
            Make.Set(panes, "m_FTUEPurchase_DecorationObject", ftuePurchase);
            Make.Set(panes, "m_FTUEPurchase_DecorationButton", Make.Button("m_FTUEPurchase_DecorationButton", ftuePurchase.transform));
            // Both fields are assigned before the object is deactivated, so the FTUE can find it
            // and show it later.
            ftuePurchase.SetActive(false);
            GameObject fakePurchase = Make.Object("m_fakePinkHousePurchaseParent", decorationsPane.transform, typeof(RectTransform));
            Make.Set(decorationsPane, "m_fakePinkHousePurchaseParent", fakePurchase.transform);
            Make.Set(decorationsPane, "m_fakePurchaseButtonParent", Make.Button("m_fakePurchaseButtonParent", fakePurchase.transform));
            fakePurchase.SetActive(false);
            // Both panes instantiate the same item view prefab.
            Make.Set(lannodexPane, "m_npcItemView", Resources.Load<NpcItemView>("Collection/NpcItemView"));
            Make.Set(decorationsPane, "m_npcItemView", Resources.Load<NpcItemView>("Collection/NpcItemView"));
            Make.Set(locationsPane, "m_LocationItemViewPrefab", Resources.Load<LocationItemView>("Collection/LocationItemView"));
            Make.Set(panes, "m_lannodexPaneView", lannodexPane);
            Make.Set(panes, "m_decorationsPaneView", decorationsPane);
            Make.Set(panes, "m_locationsPaneView", locationsPane);
            Make.Set(panes, "m_missionPaneView", missionPane);
            // the journal's slide: closing waits for IdleOut before it hides the open pane (WaitForPaneClose)
            panesObject.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { defaultState = "IdleOut" }
                .AddTransition("IdleOut", "SlideIn", "SlideIn", AnimatorControllerParameterType.Bool, 1f)
                .AddTransition("SlideIn", "IdleIn")
                .AddTransition("IdleIn", "SlideOut", "SlideIn", AnimatorControllerParameterType.Bool, 0f)
                .AddTransition("SlideOut", "IdleOut");
            // The SlideIn bool drives the journal: true moves it from IdleOut through SlideIn to
            // IdleIn, and false moves it from IdleIn through SlideOut back to IdleOut.
            Make.Set(panes, "m_paneAnimator", panesObject.GetComponent<Animator>());
            Make.Set(panes, "m_collectionHudManager", hud);
            // The HUD manager and the panes controller reference each other, so this link can only
            // be set once both exist.
            Make.Set(hud, "m_panesController", panes);

            // coin bags
            var coinBags = Make.Object("CoinBagController", canvas.transform, typeof(RectTransform)).AddComponent<CoinBagController>();
            Make.Set(coinBags, "m_coinHudLocation", coins.transform);
            Make.Set(coinBags, "m_inventory", inventory);
            Make.Set(coinBags, "m_hudManager", hud);
            Make.Set(coinBags, "m_mivilinDatabase", npcs);
            // Here the bag prefab is loaded as a GameObject, while PlacematNpcView loads the same
            // registered path as a CoinBag.
            Make.Set(coinBags, "m_bagPrefab", Resources.Load<GameObject>("Collection/CoinBag"));
            Make.Set(coinBags, "m_bagCoinPrefab", Resources.Load<GameObject>("Collection/BagCoin"));
            Make.Set(coinBags, "m_placematViewModel", placematViewModel);

            // the controller and its FSMs
            GameObject controllerObject = Make.Object("CollectionController");
            var controller = controllerObject.AddComponent<CollectionController>();
            // Both FSMs live on child objects of the controller, each with its own name.
            PlayMakerFSM fsm = Fsm(Make.Object("FSM", controllerObject.transform), "FSM");
            PlayMakerFSM npcFsm = Fsm(Make.Object("Npc Unlock Dialogue FSM", controllerObject.transform), "Npc Unlock Dialogue FSM");
            // Each FSM gets its own CollectionFsmReferences with identical contents, so actions
            // running in either graph reach the same services.
            foreach (PlayMakerFSM f in new[] { fsm, npcFsm })
            {
                var refs = f.gameObject.AddComponent<CollectionFsmReferences>();
                Make.Set(refs, "m_missionService", missionService);
                Make.Set(refs, "m_hud", hud);
                Make.Set(refs, "m_cinematicDatabase", cinematics);
                Make.Set(refs, "m_mivilinDatabase", npcs);
                Make.Set(refs, "m_collectionController", controller);
                Make.Set(refs, "m_heartService", heartService);
                Make.Set(refs, "m_boosterDatabase", boosters);
                Make.Set(refs, "m_coinMineController", coinBags);
                Make.Set(refs, "_mIconDatabase", icons);
                Make.Set(refs, "m_collectionViewModel", collectionViewModel);
                Make.Set(refs, "_mDailyGiftReloader", dailyGiftReloader);
                Make.Set(refs, "m_collectionPanesController", panes);
                Make.Set(refs, "m_placematGrid", placematViewModel);
                Make.Set(refs, "m_iamLocationSaleButtonObject", saleButton);
            }
            Make.Set(controller, "m_papaQuestService", papaQuestService);
            Make.Set(controller, "m_hud", hud);
            Make.Set(controller, "m_defaultMusic", Resources.Load<AudioClip>("Music/CollectionMusic"));
            Make.Set(controller, "m_collectionFSM", fsm);
            Make.Set(controller, "m_npcUnlockDialogueFSM", npcFsm);
            Make.Set(controller, "m_challengeModeHUD", challengeModeHud);
            // The challenge HUD holds the main FSM as well as the controller.
            Make.Set(challengeModeHud, "m_collectionFSM", fsm);
            leftArrow.GetComponent<Button>().onClick.AddListener(controller.HandleLeftArrowLocationClick);
            // The arrows call the controller, and the controller's location change is handled by
            // the main graph's Location Change states.
            rightArrow.GetComponent<Button>().onClick.AddListener(controller.HandleRightArrowLocationClick);

            // The graphs are built after every reference has been assigned.
            BuildMainGraph(fsm);
            BuildNpcUnlockGraph(npcFsm);
            EventsHud.Wire(hud);
            // Added last, onto the placemat's object.
            placematViewModel.gameObject.AddComponent<GridDebugDisplay>();   // the grid display About toggles
        }

        /// <summary>The decorations pane's location sub-tabs (its private serializable struct LocationDecorationUIObject).</summary>
        static Array DecorationTabs(DecorationsPaneView pane, params string[] locationIds)
        {
            // NonPublic alone finds only a non-public nested type. If the struct is renamed or
            // made public, this returns null and CreateInstance throws.
            Type type = typeof(DecorationsPaneView).GetNestedType("LocationDecorationUIObject", System.Reflection.BindingFlags.NonPublic);
            // The array's element type is the struct itself, so it can be assigned to the pane's
            // field of that struct array type.
            Array tabs = Array.CreateInstance(type, locationIds.Length);
            for (int i = 0; i < locationIds.Length; i++)
            {
                GameObject tab = Make.Object("DecorationTab-" + locationIds[i], pane.transform, typeof(RectTransform), typeof(Image), typeof(Button), typeof(Animator));
                // Activator returns a boxed copy of the struct. The SetValue calls below change
                // that box, and tabs.SetValue copies it into the array, so every field has to be
                // set before the copy.
                object value = Activator.CreateInstance(type);
                // GetField with no binding flags finds only public instance fields, so each of
                // these struct fields must be public.
                type.GetField("locationId").SetValue(value, locationIds[i]);
                type.GetField("activeTabObject").SetValue(value, Make.Object("Active", tab.transform, typeof(RectTransform)));
                type.GetField("tabButton").SetValue(value, tab.GetComponent<Button>());
                type.GetField("badgeObject").SetValue(value, Make.Object("Badge", tab.transform, typeof(RectTransform)));
                type.GetField("badgeNumberText").SetValue(value, Make.Object("BadgeNumber", tab.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
                // The tab's lock animator is the Animator on the tab object itself.
                type.GetField("lockAnimator").SetValue(value, tab.GetComponent<Animator>());
                type.GetField("rectTransform").SetValue(value, tab.GetComponent<RectTransform>());
                tabs.SetValue(value, i);
            }
            return tabs;
        }

        /// <summary>
        /// Adds a PlayMakerFSM component and names it; the graph is added later by the Build
        /// methods.
        /// </summary>
        static PlayMakerFSM Fsm(GameObject go, string name)
        {
            PlayMakerFSM fsm = go.AddComponent<PlayMakerFSM>();
            fsm.FsmName = name;
            return fsm;
        }

        /// <summary>Every input (the set InputLocker.Reset allows and AllInputAllowed expects).</summary>
        static QuameVio.BubbleShooter.InputLocker.Inputs AllInputs
        {
            // Starts from NONE and ORs in every declared value. For example, values 1, 2 and 4
            // give 7, so any input added to the enum later is included automatically.
            get
            {
                var all = QuameVio.BubbleShooter.InputLocker.Inputs.NONE;
                foreach (QuameVio.BubbleShooter.InputLocker.Inputs input in Enum.GetValues(typeof(QuameVio.BubbleShooter.InputLocker.Inputs)))
                    all |= input;
                return all;
            }
        }

        /// <summary>
        /// The yes and no events are looked up by name once and shared by every yes/no action in
        /// both graphs.
        /// </summary>
        static readonly FsmEvent Yes = FsmEvent.GetFsmEvent("yes");
        static readonly FsmEvent No = FsmEvent.GetFsmEvent("no");

        /// <summary>
        /// Sets the action's yesEvent and noEvent fields and returns the same action, so it can be
        /// used inline in the steps table.
        /// </summary>
        static T YesNo<T>(T action) where T : FsmStateAction
        {
            Make.Set(action, "yesEvent", Yes);
            Make.Set(action, "noEvent", No);
            return action;
        }

        /// <summary>The main "FSM": start-up steps, one state each, FINISHED (or yes/no) to the next.</summary>
        static void BuildMainGraph(PlayMakerFSM fsm)
        {
            // Variables that the graph's actions may read by name.
            fsm.FsmVariables.Add(new FsmString("unlockNPCDialog"));
            fsm.FsmVariables.Add(new FsmBool("ShowAllLevelsCompletedPopup"));
            var playButtonFtue = new PlayButtonFTUEAction();
            // The play button FTUE's arrow is the FtueDownArrow prefab registered in Register.
            Make.Set(playButtonFtue, "downArrow", Resources.Load<GameObject>("Collection/FtueDownArrow"));
            // The table order is the run order: unless a branch below reroutes an answer, each
            // step goes on to the next one. The last entry, "Idle", has no action.
            var steps = new (string name, FsmStateAction action)[]
            {
                ("Change Background", new ChangeCollectionLocationBackgroundAction { isInstant = false }),
                ("New Player Coins", new AddNewPlayerCoinsMaybeAction()),
                ("Credit Discontinued Boosters", new CreditDiscontinuedBoostersAction()),
                ("Fulfill Unfulfilled", new FulfillUnfulfilledAction()),
                ("Initial FTUE", YesNo(new InitialFTUEAction())),
                ("Facebook Connect", new FacebookConnectAction()),
                ("Unlimited Hearts Event", new UnlimitedHeartsEventFirstTimeAction()),
                ("Seasonal Events", new InitializeSeasonalEventsAction()),
                ("Seasonal Event HUD", new InitializeSeasonalEventHUDAction()),
                ("Papa Quest Starter", new PopPapaQuestStarterAction()),
                ("Papa Quest HUD", new InitializePapaQuestHUDAction()),
                ("Minimap Event HUD", new InitializeMinimapEventHUDAction()),
                ("Minimap Reward", new PopMinimapRewardIfCompletedAction()),
                ("Heftys Challenge Mode", new InitializeHeftysChallengeModeAction()),
                ("Is There A Heftys Challenge", YesNo(new IsThereAHeftysChallengeAction())),   // the HUD only for a challenge
                ("Heftys Challenge HUD", new InitializeHeftysChallengeHUD()),
                ("Heftys Leaderboard First Time", new PopHeftysLeaderboardFirstTimeAction()),
                ("Was Mivilin Collected", YesNo(new WasMivilinCollectedAction())),
                ("Is There Dialogue", YesNo(new IsThereDialogueAction())),
                ("Do Dialogue", new DoDialogueAction()),
                ("Tap Mystery Mivilin", new TapMysteryMivilinAction()),
                ("Complete Mission", new CompleteMissionAction()),
                ("Has Next Mission", YesNo(new HasNextMissionAction())),
                ("Is Mission In Progress", YesNo(new IsMissionInProgressAction())),
                ("Accept Current Mission", new AcceptCurrentMissionAction()),
                ("Mission Goal HUD", new UpdateMissionGoalHudAction()),
                ("Is Location Ready For Unlock", YesNo(new IsLocationReadyForUnlock())),
                ("Unlock Location", new UnlockLocationAction()),
                ("Is Location FTUE Shown", YesNo(new IsLocationFTUEShownAction())),
                ("Open Locations Tab For FTUE", new OpenLocationsTabJournalForFTUEAction()),
                ("Location FTUE Shown", new LocationFTUEShownAction()),
                ("Unlock Booster Popup", new UnlockBoosterPopupAction()),
                ("Daily Gift", new DailyGiftAction()),
                ("Coin Mine", new CoinMineAction()),
                ("Placemat Save", new PlacematSaveAction()),
                ("Allow Input", new AllowInputInInputLockerAction { inputToAllow = AllInputs }),
                ("Is All Levels Completed Popup Due", YesNo(new IsAllLevelsCompletedPopupDueAction())),
                ("Open All Levels Completed", new OpenAllLevelsCompletedAction()),
                ("Decoration Purchase FTUE", new DecorationPurchaseFTUEAction()),
                ("Play Button FTUE", playButtonFtue),
                ("Idle", null),
            };
            // Every state except the last gets FINISHED, yes and no to the next step, so a step
            // continues whichever way it ends. "Idle" gets no outgoing transitions, so start-up
            // stops there.
            for (int i = 0; i < steps.Length; i++)
            {
                if (steps[i].action == null)
                    fsm.AddState(steps[i].name);
                else
                    fsm.AddState(steps[i].name, steps[i].action);
                // The last state gets no transitions, because there is no next step for it.
                if (i + 1 < steps.Length)
                {
                    fsm.AddTransition(steps[i].name, "FINISHED", steps[i + 1].name);
                    fsm.AddTransition(steps[i].name, "yes", steps[i + 1].name);
                    fsm.AddTransition(steps[i].name, "no", steps[i + 1].name);
                }
            }
            // the branches
            fsm.AddTransition("Initial FTUE", "yes", "Facebook Connect");
            // When there is no Heftys challenge, the route skips the challenge HUD and the
            // first-time leaderboard and goes on to Was Mivilin Collected.
            fsm.AddTransition("Is There A Heftys Challenge", "no", "Was Mivilin Collected");
            // When no character was collected, the route skips the dialogue, the mystery tap and
            // Complete Mission.
            fsm.AddTransition("Was Mivilin Collected", "no", "Has Next Mission");
            // When there is no dialogue, Do Dialogue is skipped.
            fsm.AddTransition("Is There Dialogue", "no", "Tap Mystery Mivilin");
            // When there is no next mission, the route skips the in-progress check and accepting a
            // mission, and goes straight to Mission Goal HUD.
            fsm.AddTransition("Has Next Mission", "no", "Mission Goal HUD");
            // A mission that is already in progress is not accepted again.
            fsm.AddTransition("Is Mission In Progress", "yes", "Mission Goal HUD");
            // When the location is not ready, Unlock Location is skipped.
            fsm.AddTransition("Is Location Ready For Unlock", "no", "Is Location FTUE Shown");
            // When the location FTUE has already been shown, the route skips opening the tab and
            // marking the FTUE as shown.
            fsm.AddTransition("Is Location FTUE Shown", "yes", "Unlock Booster Popup");
            // When the all-levels-completed popup is not due, the popup step is skipped.
            fsm.AddTransition("Is All Levels Completed Popup Due", "no", "Decoration Purchase FTUE");
            fsm.SetStartState("Change Background");

            // a location picked from the pane or the arrows
            fsm.AddState("Location Change", new ChangeCollectionLocationBackgroundAction { isInstant = false });
            fsm.AddState("Location Change Save", new PlacematSaveAction());
            // A global transition, so LocationBackgroundChange jumps to Location Change from
            // whichever state is current.
            fsm.AddGlobalTransition("LocationBackgroundChange", "Location Change");
            fsm.AddTransition("Location Change", "FINISHED", "Location Change Save");
            // After the save the graph rests in Idle, the same state that start-up ends in.
            fsm.AddTransition("Location Change Save", "FINISHED", "Idle");
        }

        /// <summary>The placemat (a scroll view whose scaled content holds the characters) with its view model and view;
        /// the map's and a friend's village share it.</summary>
        internal static PlacematViewModel Placemat(Transform canvas)
        {
            GameObject placemat = Make.Object("Placemat", canvas, typeof(RectTransform), typeof(ScrollRect));
            ScrollRect scroll = placemat.GetComponent<ScrollRect>();
            // The scaler is the scroll view's content and the characters' parent sits under it, so
            // scaling the scaler scales every character with it.
            GameObject scaler = Make.Object("Scaler", placemat.transform, typeof(RectTransform));
            GameObject npcs = Make.Object("Npcs", scaler.transform, typeof(RectTransform));
            scroll.content = scaler.GetComponent<RectTransform>();
            var placematViewModel = placemat.AddComponent<PlacematViewModel>();
            Make.Set(placematViewModel, "m_scaler", scaler.GetComponent<RectTransform>());
            Make.Set(placematViewModel, "m_scrollRect", scroll);
            Make.Set(placematViewModel, "m_npcsParent", npcs.transform);
            var placematView = placemat.AddComponent<PlacematView>();
            Make.Set(placematView, "m_placematViewModel", placematViewModel);
            // The view instantiates the PlacematNpcView prefab registered in Register.
            Make.Set(placematView, "m_placematNpcViewPrefab", Resources.Load<PlacematNpcView>("Collection/PlacematNpcView"));
            Make.Set(placematView, "m_npcsParent", npcs.transform);
            return placematViewModel;
        }

        /// <summary>"Npc Unlock Dialogue FSM": a character given by a reward box, its dialogue, then onto the placemat.</summary>
        static void BuildNpcUnlockGraph(PlayMakerFSM fsm)
        {
            fsm.FsmVariables.Add(new FsmString("unlockNPC"));
            // Declared in both graphs, since each of them runs DoDialogueAction.
            fsm.FsmVariables.Add(new FsmString("unlockNPCDialog"));
            fsm.AddState("Idle");
            // The force flags make the dialogue and the unlock run for the character that a reward
            // box gave.
            fsm.AddState("Dialogue", new DoDialogueAction { m_forceDialogueAction = true });
            fsm.AddState("Unlock", new TapMysteryMivilinAction { m_forceToUnlockMivilin = true });
            fsm.AddState("Done", new ArbitraryNpcUnlockDoneAction());
            // Any state jumps to Dialogue on UnlockArbitraryNPC.
            fsm.AddGlobalTransition("UnlockArbitraryNPC", "Dialogue");
            fsm.AddTransition("Dialogue", "FINISHED", "Unlock");
            fsm.AddTransition("Unlock", "FINISHED", "Done");
            // Returning to Idle leaves the graph ready for the next UnlockArbitraryNPC.
            fsm.AddTransition("Done", "FINISHED", "Idle");
            fsm.SetStartState("Idle");
        }
    }
}
