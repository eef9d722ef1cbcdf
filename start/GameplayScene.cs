// The "LannodexGameplay" scene and its prefabs (see Builders): the game initializer with the game, shooter, board and
// launcher prefabs, the shooter's PlayMaker turn graph, the bubble prefabs through a BubbleDatabase, the camera, the HUD
// and the level's popups. Layout in world units: the camera (orthographic, size 10) shows x -5.625..5.625, y -10..10, so
// a screen pixel is (540 + 96 x, 960 + 96 y); the board's 11 columns span x -5.5..5.5 from y 9 down; the launcher is at
// (0, -7) (pixel 540, 288), the next bubble at (-1.5, -7.8) (pixel 396, 211).
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using QuameVio.Popups;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lannodex.Start
{
    public static class GameplayScene
    {
        public const string SceneName = "LannodexGameplay";
        const string Prefabs = "Prefabs/Gameplay/";
        /// <summary>
        /// There is no None here, so the coloured bubble gets art for exactly these six colours.
        /// </summary>
        static readonly BubbleColorMask[] Colors =
            { BubbleColorMask.Red, BubbleColorMask.Blue, BubbleColorMask.Yellow, BubbleColorMask.Green, BubbleColorMask.Teal, BubbleColorMask.Purple };

        public static void Register()
        {
            Host.RegisterScene(SceneName, BuildScene);
            Host.RegisterPrefab(Prefabs + "ColoredBubble", BuildColoredBubble);
            Host.RegisterPrefab(Prefabs + "ItemBubble", () => BuildArtBubble("ItemBubble", typeof(ItemBubble)));
            Host.RegisterPrefab(Prefabs + "NpcBubble", BuildNpcBubble);
            Host.RegisterPrefab(Prefabs + "PopEffect", () => Make.Object("PopEffect", null, typeof(ParticleSystem), typeof(BasePoolable)));
            Host.RegisterPrefab(Prefabs + "FireworksVFX", () => Make.Object("FireworksVFX", null, typeof(BasePoolable)));
            Host.RegisterPrefab(Prefabs + "BubbleLauncher", BuildLauncher);
            Host.RegisterPrefab(Prefabs + "MivilinBoard", BuildBoard);
            Host.RegisterPrefab(Prefabs + "LannodexBubbleShooter", BuildShooter);
            Host.RegisterPrefab(Prefabs + "LannodexActualGame", BuildActualGame);
            GameplayPopups.Register();
            GameplayBubbles.Register();
        }

        static void BuildScene()
        {
            GameObject camera = Make.Object("Main Camera", null, typeof(Camera));
            // Size 10 is the half-height. 20 units over 1920 pixels is 96 pixels per unit, and
            // 1080 / 96 = 11.25 units wide, hence x -5.625..5.625.
            camera.GetComponent<Camera>().orthographicSize = 10f;
            // Placed at z -10 so the layout plane at z 0 lies in front of the camera.
            camera.transform.position = new Vector3(0f, 0f, -10f);
            Make.Object("EventSystem", null, typeof(EventSystem), typeof(StandaloneInputModule));
            // The win sequence flies the objective counters to "/PopupCamera/Canvas".
            GameObject popupCamera = Make.Object("PopupCamera", null, typeof(Camera));
            // The path "/PopupCamera/Canvas" depends on both of these object names.
            Make.Object("Canvas", popupCamera.transform, typeof(RectTransform), typeof(Canvas));

            GameObject services = Make.Object("GameplayServices");
            HeartService hearts = services.AddComponent<HeartService>();
            PapaQuestService papaQuests = services.AddComponent<PapaQuestService>();
            MivilinInventory inventory = services.AddComponent<MivilinInventory>();
            Make.Set(papaQuests, "m_iconDatabase", Database<IconDatabase>());
            Make.Set(papaQuests, "m_coinInventory", inventory);
            services.AddComponent<CoroutineRunner>();
            GameplayBoosters.ToolTips(services);
            GameObject video = Make.Object("RewardedVideoAttachment", services.transform, typeof(RewardedVideoAttachment));
            Make.Set(video.GetComponent<RewardedVideoAttachment>(), "defaultParent", services.transform);

            // The HUD is built first because the initializer and the booster wiring both take it.
            LannodexGameplayHud hud = GameplayHud.Build();

            GameObject initializerObject = Make.Object("MivilinGameInitializer");
            MivilinGameInitializer initializer = initializerObject.AddComponent<MivilinGameInitializer>();
            Make.Set(initializer, "m_hud", hud);
            Make.Set(initializer, "gamePrefab", Resources.Load<GameObject>(Prefabs + "LannodexActualGame").GetComponent<LannodexActualGame>());
            Make.Set(initializer, "testPrefab", Resources.Load<GameObject>(GameplayTestGame.Prefab).GetComponent<LannodexTestGame>());
            Make.Set(initializer, "m_monoHeartService", hearts);
            Make.Set(initializer, "m_papaQuestService", papaQuests);
            Make.Set(initializer, "m_inventory", inventory);
            Make.Set(initializer, "m_boardPrefab", Resources.Load<GameObject>(Prefabs + "MivilinBoard").GetComponent<MivilinBoard>());
            GameplayBoosters.WireHud(hud);
            GameplayBoss.Wire(initializer);
            Make.Set(initializer, "m_starShowerBackgroundAnimator", Make.Object("StarShowerBackground", null, typeof(Animator)).GetComponent<Animator>());
            // Runs after the initializer exists, since the background setter holds it.
            Background(initializer);
        }

        /// <summary>The level's background: the level's location's (LocationBackgroundSetter, from LocationDatabase and
        /// BackgroundTextureDatabase) when the level data is loaded.</summary>
        static void Background(MivilinGameInitializer initializer)
        {
            GameObject background = Make.Object("Background", null, typeof(SpriteRenderer));
            LocationBackgroundSetter setter = background.AddComponent<LocationBackgroundSetter>();
            Make.Set(setter, "m_backgroundSpriteRenderer", background.GetComponent<SpriteRenderer>());
            Make.Set(setter, "m_gameInitializer", initializer);
        }

        /// <summary>The launcher's aim line (the game's MivilinAimLine) and its impact marker: an empty bubble's art
        /// where the shot will land (SingleBubbleImpactAimline).</summary>
        static void AimLine(MivilinAimLine line, BubbleLauncher launcher)
        {
            Make.Set(line, "m_bubbleLauncher", launcher);
            // The impact marker lives on the aim line's own object and becomes its default.
            SingleBubbleImpactAimline impact = line.gameObject.AddComponent<SingleBubbleImpactAimline>();
            Make.Set(impact, "m_impactEmptyArtwork", Resources.Load<BubbleArtPoolable>("Prefabs/Gameplay/ImpactEmptyArtwork"));
            Make.Set(line, "m_defaultImpactAimLine", impact);
        }

        // ---- bubbles ----

        static GameObject BuildBubble(string name, Type type)
        {
            GameObject go = Make.Object(name);
            CircleCollider2D collider = go.AddComponent<CircleCollider2D>();
            collider.radius = 0.5f;
            BaseBubble bubble = (BaseBubble)go.AddComponent(type);
            // Plain bubbles draw their art on the root. GameplayBubbles' classes use an
            // ArtPlacement child instead.
            bubble.artPlacement = go.transform;
            // This PopEffect is a BasePoolable, unlike the ParticleEffectPoolable at Art +
            // "PopEffect" that GameplayBubbles gives.
            Make.Set(bubble, "popEffectPrefab", Resources.Load<GameObject>(Prefabs + "PopEffect"));
            DebugTools.Bubble(bubble);
            return go;
        }

        /// <summary>A bubble whose look is one art prefab (m_bubbleArtPrefab).</summary>
        static GameObject BuildArtBubble(string name, Type type)
        {
            GameObject go = BuildBubble(name, type);
            // The art object is unparented. It is held as the prefab reference, not as a child of
            // the bubble.
            GameObject art = Make.Object(name + "Art", null, typeof(SpriteRenderer), typeof(BasePoolable));
            art.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("BubbleArt/" + name);
            Make.Set(go.GetComponent<BaseBubble>(), "m_bubbleArtPrefab", art);
            return go;
        }

        /// <summary>The NPC bubble: its art (NPCBubbleArt) sits on a child that only the NPC's center cell shows.</summary>
        static GameObject BuildNpcBubble()
        {
            GameObject go = BuildArtBubble("NpcBubble", typeof(NpcBubble));
            NpcBubble npc = go.GetComponent<NpcBubble>();
            npc.artPlacement = Make.Object("ArtPlacement", go.transform).transform;
            // Without an NpcDatabase asset an empty one is made. The same instance goes to both
            // the art and the bubble.
            MivilinDatabase npcs = Resources.Load<MivilinDatabase>("NpcDatabase") ?? ScriptableObject.CreateInstance<MivilinDatabase>();
            // This is the art made by BuildArtBubble, so NPCBubbleArt joins the SpriteRenderer and
            // BasePoolable on that object.
            GameObject art = (GameObject)Make.Get(npc, "m_bubbleArtPrefab");
            NPCBubbleArt npcArt = art.AddComponent<NPCBubbleArt>();
            Make.Set(npcArt, "m_artPrefabs", new[] { new NPCBubbleArt.ArtData { id = "default", resourcePath = "NpcBubbleArt/default" } });
            Make.Set(npcArt, "m_mivilinDatabase", npcs);
            // An empty array, not null, meaning no per-colour pop effects.
            Make.Set(npc, "popEffectPrefabPairs", new ColorGameObjectPair[0]);
            Make.Set(npc, "m_mivilinDatabase", npcs);
            return go;
        }

        static GameObject BuildColoredBubble()
        {
            GameObject go = BuildBubble("ColoredBubble", typeof(ColoredBubble));
            var pairs = new List<ColorGameObjectPlacement>();
            foreach (BubbleColorMask color in Colors)
            {
                GameObject art = Make.Object(color + "BubbleArt", null, typeof(SpriteRenderer), typeof(BasePoolable));
                // Red gives "RedBubbleArt" and the sprite "BubbleArt/bubble_red". ToLowerInvariant
                // keeps the path the same under any culture.
                art.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("BubbleArt/bubble_" + color.ToString().ToLowerInvariant());
                pairs.Add(new ColorGameObjectPlacement(color, art, go.transform));
            }
            Make.Set(go.GetComponent<ColoredBubble>(), "artPrefabPairs", pairs.ToArray());
            // No sprite is set on the random art.
            GameObject randomArt = Make.Object("RandomBubbleArt", null, typeof(SpriteRenderer), typeof(BasePoolable));
            Make.Set(go.GetComponent<ColoredBubble>(), "randomBubbleArtPrefab", randomArt);
            return go;
        }

        static BubbleDatabase BuildBubbleDatabase()
        {
            // A new asset is made per call, so the launcher's queue and the shooter each get their
            // own database.
            BubbleDatabase database = ScriptableObject.CreateInstance<BubbleDatabase>();
            database.name = "BubbleDatabase";
            // The scene's three prefabs (ids BubbleTypes.Regular, 2 and 33) come first, then
            // GameplayBubbles' in table order. An id in both lists would appear twice.
            Make.Set(database, "m_bubbles", new[]
            {
                new BubbleDatabase.BubbleTypePrefabPair { bubbleType = BubbleTypes.Regular, prefab = Resources.Load<GameObject>(Prefabs + "ColoredBubble") },
                new BubbleDatabase.BubbleTypePrefabPair { bubbleType = 2, prefab = Resources.Load<GameObject>(Prefabs + "ItemBubble") },
                new BubbleDatabase.BubbleTypePrefabPair { bubbleType = 33, prefab = Resources.Load<GameObject>(Prefabs + "NpcBubble") },
            }.Concat(GameplayBubbles.Entries()).ToArray());
            return database;
        }

        // ---- launcher, board, shooter, game ----

        static GameObject BuildLauncher()
        {
            GameObject go = Make.Object("BubbleLauncher", null, typeof(Animator), typeof(BoxCollider2D));
            go.transform.position = new Vector3(0f, -7f, 0f);
            // The swap area is 1.2 units square and centred on the next bubble's spot: local
            // (-1.5, -0.8), world (-1.5, -7.8).
            BoxCollider2D swapArea = go.GetComponent<BoxCollider2D>();
            swapArea.offset = new Vector2(-1.5f, -0.8f);
            swapArea.size = new Vector2(1.2f, 1.2f);

            GameObject aim = Make.Object("AimLine", go.transform, typeof(MivilinAimLine));
            BubbleLauncher launcher = go.AddComponent<BubbleLauncher>();
            Make.Set(launcher, "aimLine", aim.GetComponent<AimLine>());
            // Runs after AddComponent<BubbleLauncher> because the aim line stores the launcher.
            AimLine(aim.GetComponent<MivilinAimLine>(), launcher);

            BubbleQueue queue = go.AddComponent<BubbleQueue>();
            queue.bubbleDatabase = BuildBubbleDatabase();
            // The active bubble sits at the launcher's origin, (0, -7). The queue runs left in
            // 1.2-unit steps: -1.5, -2.7, -3.9.
            Transform active = Make.Object("ActiveBubbleSpawnPoint", go.transform).transform;
            Transform next = Make.Object("NextBubbleSpawnPoint", go.transform).transform;
            next.localPosition = new Vector3(-1.5f, -0.8f, 0f);
            Transform third = Make.Object("ThirdBubbleSpawnPoint", go.transform).transform;
            third.localPosition = new Vector3(-2.7f, -0.8f, 0f);
            Transform fourth = Make.Object("FourthBubbleSpawnPoint", go.transform).transform;
            fourth.localPosition = new Vector3(-3.9f, -0.8f, 0f);
            // The array order is the queue order, with the active bubble first.
            Make.Set(queue, "m_queueBubbleSpawnPoints", new[] { active, next, third, fourth });
            queue.newBubbleSpawnPoint = Make.Object("NewBubbleSpawnPoint", go.transform).transform;
            // New bubbles appear at the third slot's spot.
            queue.newBubbleSpawnPoint.localPosition = new Vector3(-2.7f, -0.8f, 0f);
            queue.bubbleFireworkSpawnPoint = active;
            queue.bubbleQueueAnimator = go.GetComponent<Animator>();
            GameObject counter = Make.Object("BubbleCounter", go.transform, typeof(TextMesh), typeof(BubbleCounterLabel));
            // Mirrors the next bubble on the right side, at world (1.5, -7.8).
            counter.transform.localPosition = new Vector3(1.5f, -0.8f, 0f);
            Make.Set(counter.GetComponent<BubbleCounterLabel>(), "bubbleQueue", queue);
            Make.Set(counter.GetComponent<BubbleCounterLabel>(), "countParameter", "count");

            Make.Set(go.AddComponent<BubbleFireworkLauncher>(), "vfxOnParameter", "on");
            return go;
        }

        static GameObject BuildBoard()
        {
            GameObject go = Make.Object("MivilinBoard");
            // The board's origin is the left end of the column span, x -5.5, at the top row's y 9.
            go.transform.position = new Vector3(-5.5f, 9f, 0f);
            MivilinBoard board = go.AddComponent<MivilinBoard>();
            Transform container = Make.Object("BubbleContainer", go.transform).transform;
            Make.Set(board, "m_bubbleContainer", container);
            GameObject ceiling = Make.Object("Ceiling", go.transform, typeof(SpriteRenderer), typeof(BoxCollider2D));
            ceiling.layer = (int)LayerType.CS_BOARD;
            ceiling.GetComponent<BoxCollider2D>().offset = new Vector2(5.5f, 5.5f);   // its bottom edge on the top row's top, where the shooter moves it
            // The box spans local x -1..12 and y 0.5..10.5, which is world x -6.5..6.5 from y 9.5
            // up. Its width reaches the walls' outer faces.
            ceiling.GetComponent<BoxCollider2D>().size = new Vector2(13f, 10f);
            Make.Set(board, "m_ceiling", ceiling.transform);
            Make.Set(board, "m_colCount", 11);
            // Set through reflection because the field's element type isn't named here. If the
            // field is renamed, GetField returns null and SetValue throws. The empty array leaves
            // the board with no entries.
            var supers = typeof(MivilinBoard).GetField("m_lannodex", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            supers.SetValue(board, Array.CreateInstance(supers.FieldType.GetElementType(), 0));
            Make.Set(board, "m_mivilinAnimParent", Make.Object("MivilinAnimParent", go.transform, typeof(Animator)).transform);
            // The side walls the shot bounces off (the launcher's "poolLayer").
            foreach (float x in new[] { -0.5f, 11.5f })
            {
                // The walls are 1 wide at local x -0.5 and 11.5. Their inner faces sit at 0 and
                // 11, which is world -5.5 and 5.5, the edges of the 11 columns. They are 40 tall,
                // from local y -30 to 10 (world -21 to 19), past the camera's -10..10.
                GameObject wall = Make.Object(x < 0 ? "LeftWall" : "RightWall", go.transform, typeof(BoxCollider2D));
                wall.layer = 11;
                wall.transform.localPosition = new Vector3(x, -10f, 0f);
                wall.GetComponent<BoxCollider2D>().size = new Vector2(1f, 40f);
            }
            return go;
        }

        static GameObject BuildShooter()
        {
            GameObject go = Make.Object("LannodexBubbleShooter");
            SuperManager super = go.AddComponent<SuperManager>();
            LannodexBubbleShooter shooter = go.AddComponent<LannodexBubbleShooter>();
            Make.Set(shooter, "m_superManager", super);
            // Both VFX fields take the same FireworksVFX prefab.
            Make.Set(shooter, "m_fireworksVFX", Resources.Load<GameObject>(Prefabs + "FireworksVFX"));
            Make.Set(shooter, "m_starBubbleIntroVFXPrefab", Resources.Load<GameObject>(Prefabs + "FireworksVFX"));
            Make.Set(shooter, "m_bubbleDatabase", BuildBubbleDatabase());
            Make.Set(shooter, "m_bubbleLauncherPrefab", Resources.Load<GameObject>(Prefabs + "BubbleLauncher").GetComponent<BubbleLauncher>());
            PlayMakerFSM fsm = go.AddComponent<PlayMakerFSM>();
            BuildTurnGraph(fsm);
            // Disabled like the boss shooter, so the graph doesn't run until the FSM is enabled.
            fsm.enabled = false;
            return go;
        }

        /// <summary>The shooter's turn loop, as the prefab's PlayMaker graph held it.</summary>
        internal static void BuildTurnGraph(PlayMakerFSM fsm)
        {
            fsm.FsmName = "Bubble Shooter";
            fsm.AddState("Intro", new BubbleShooterIntroAction());
            fsm.AddState("Prelevel Boosters", new MivilinActivatePrelevelBoostersAction(), new UsePrelevelBoosterInventoryAction());
            fsm.AddState("Start Turn", new BubbleShooterStartTurnAction());
            fsm.AddState("Wait For Shot", new BubbleShooterWaitForShotAction());
            fsm.AddState("Pop And Drop", new BubbleShooterWaitForBubblesAction());
            fsm.AddState("Drop Unanchored", new BubbleShooterDropUnanchoredBubblesAction(), new BubbleShooterDoBubbleActionsAfterPoppingAll());
            fsm.AddState("Special Bubbles", new BubbleShooterWaitForSpecialBubbleActions(), new BubbleShooterWaitForBubblesAction());
            fsm.AddState("End Turn", new BubbleShooterEndTurnAction());
            // The events are looked up by name. "WIN" and "LOSE" must match the transitions below
            // and GameplayBoss's WIN transition.
            fsm.AddState("Check Game Over", new BubbleShooterCheckGameOverAction { winEvent = FsmEvent.GetFsmEvent("WIN"), loseEvent = FsmEvent.GetFsmEvent("LOSE") });
            // The actions run in this order: hide the HUD, zoom, play the win animation, then the
            // win itself.
            fsm.AddState("Win", new BubbleShooterHideGameplayHudAction(), new BubbleShooterWinZoomAction(), new BubbleShooterAnimSuperMivilinWin(), new BubbleShooterWinAction());
            fsm.AddState("Lose", new BubbleShooterLoseAction { secondChanceEvent = FsmEvent.GetFsmEvent("SECOND CHANCE") });
            // This state has no actions and no outgoing transitions, so the graph ends here.
            fsm.AddState("Game Over");
            fsm.SetStartState("Intro");
            fsm.AddTransition("Intro", "FINISHED", "Prelevel Boosters");
            fsm.AddTransition("Prelevel Boosters", "FINISHED", "Start Turn");
            fsm.AddTransition("Start Turn", "FINISHED", "Wait For Shot");
            fsm.AddTransition("Wait For Shot", "FINISHED", "Pop And Drop");
            fsm.AddTransition("Pop And Drop", "FINISHED", "Drop Unanchored");
            fsm.AddTransition("Drop Unanchored", "FINISHED", "Special Bubbles");
            fsm.AddTransition("Special Bubbles", "FINISHED", "End Turn");
            fsm.AddTransition("End Turn", "FINISHED", "Check Game Over");
            // Neither a win nor a loss, so the next turn starts.
            fsm.AddTransition("Check Game Over", "FINISHED", "Start Turn");
            fsm.AddTransition("Check Game Over", "WIN", "Win");
            fsm.AddTransition("Check Game Over", "LOSE", "Lose");
            fsm.AddTransition("Win", "FINISHED", "Game Over");
            // Lose leaves only on SECOND CHANCE. Without that event the graph stays in Lose.
            fsm.AddTransition("Lose", "SECOND CHANCE", "Start Turn");
        }

        /// <summary>A database asset: Resources "name" when the data is there, else an empty one.</summary>
        public static T Database<T>() where T : ScriptableObject
        {
            // The Resources path is the bare type name, e.g. "IconDatabase". When no asset exists,
            // each call makes a new empty instance, so callers don't share it.
            T database = Resources.Load<T>(typeof(T).Name);
            if (database == null)
            {
                database = ScriptableObject.CreateInstance<T>();
                database.name = typeof(T).Name;
            }
            return database;
        }

        static GameObject BuildActualGame()
        {
            GameObject go = Make.Object("LannodexActualGame");
            LannodexActualGame game = go.AddComponent<LannodexActualGame>();
            Make.Set(game, "bubbleShooterPrefab", Resources.Load<GameObject>(Prefabs + "LannodexBubbleShooter").GetComponent<LannodexBubbleShooter>());
            Make.Set(game, "m_collectionSceneName", CollectionScene.Name);
            Make.Set(game, "m_boosterDatabase", Database<BoosterDatabase>());
            Make.Set(game, "m_iconDatabase", Database<IconDatabase>());
            // Runs after the game component exists, since Wire sets its boss shooter field.
            GameplayBoss.Wire(game);
            return go;
        }
    }
}
