// The minimap event's scene "LannodexMiniMap" (its own level track): what the Editor's scene held. MinimapViewModel
// with its MinimapView (play button, prize window) and HUD view, one button per level wired to OpenLevel(n), the
// back button wired to GotoCollectionScene; and the "MinimapEventManager" prefab BaseMinimapInitializer loads.
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using QuameVio.Minimap;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lannodex.Start
{
    /// <summary>
    /// Register only hands the host two builders; neither the scene nor the event manager prefab is
    /// built until the host calls them.
    /// </summary>
    public static class MiniMapScene
    {
        public const string Name = "LannodexMiniMap";
        /// <summary>
        /// This sets how many prize slots and level buttons the scene gets. With 3, the view has
        /// PrizeImage1 to PrizeImage3 and PrizeQuantity1 to PrizeQuantity3, and the buttons Level1
        /// to Level3 call OpenLevel(1) to OpenLevel(3).
        /// </summary>
        public const int Levels = 3;

        public static void Register()
        {
            StandIn.Host.RegisterScene(Name, Build);
            StandIn.Host.RegisterPrefab("MinimapEventManager", () =>
            {
                GameObject go = Make.Object("MinimapEventManager");
                var manager = go.AddComponent<QuameVio.MinimapEvent.MinimapEventManager>();
                // The booster database is loaded from Resources each time the prefab builder runs,
                // not when Register runs.
                Make.Set(manager, "m_boosterDatabase", Resources.Load<BoosterDatabase>("BoosterDatabase"));
                return go;
            });
        }

        static void Build()
        {
            Make.Object("Main Camera", null, typeof(Camera));
            Make.Object("EventSystem", null, typeof(EventSystem));
            GameObject canvas = Make.Object("Canvas", null, typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
            // The tooltip service sits under the canvas and gets a single tooltip prefab, the text
            // one loaded from Collection/Text.
            var toolTips = Make.Object("ToolTipService", canvas.transform, typeof(RectTransform)).AddComponent<QuameVio.ToolTips.ToolTipService>();
            Make.Set(toolTips, "m_toolTipPrefabs", new System.Collections.Generic.List<QuameVio.ToolTips.ToolTipBase> { Resources.Load<QuameVio.ToolTips.ToolTipText>("Collection/Text") });

            GameObject minimap = Make.Object("Minimap", canvas.transform, typeof(RectTransform));
            var viewModel = minimap.AddComponent<MinimapViewModel>();
            var view = Make.Object("MinimapView", minimap.transform, typeof(RectTransform)).AddComponent<MinimapView>();
            // The view holds the play button, but the button is parented to the minimap root
            // rather than to the view.
            Make.Set(view, "m_playButton", Make.Button("PlayButton", minimap.transform));
            var images = new Image[Levels];
            var quantities = new Text[Levels];
            for (int i = 0; i < Levels; i++)
            {
                // Slot i of both prize arrays is named for level i + 1, so index 0 pairs with
                // PrizeImage1 and PrizeQuantity1.
                images[i] = Make.Object("PrizeImage" + (i + 1), view.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>();
                quantities[i] = Make.Object("PrizeQuantity" + (i + 1), view.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
            }
            Make.Set(view, "m_prizeWindowImages", images);
            Make.Set(view, "m_prizeWindowQuantityTexts", quantities);
            Make.Set(view, "m_iconDatabase", Resources.Load<IconDatabase>("IconDatabase"));

            var animators = new Animator[Levels];
            for (int i = 0; i < Levels; i++)
            {
                // Each pass copies the level into a fresh local so each listener keeps its own
                // value. A lambda reading i would see it after the loop ends, at 3, and every
                // button would open level 4.
                int level = i + 1;
                GameObject button = Make.Object("Level" + level, minimap.transform, typeof(RectTransform), typeof(Image), typeof(Button), typeof(Animator));
                button.GetComponent<Button>().onClick.AddListener(() => viewModel.OpenLevel(level));
                // Animator i belongs to button Level(i + 1), in the same index order as the prize
                // slots.
                animators[i] = button.GetComponent<Animator>();
            }
            Make.Set(viewModel, "m_buttonAnimators", animators);
            Make.Set(viewModel, "m_view", view);
            Make.Set(viewModel, "m_hudView", Make.Object("MinimapHud", minimap.transform, typeof(RectTransform)).AddComponent<LannodexMinimapHudView>());
            Make.Set(viewModel, "m_minimapDefaultMusic", Resources.Load<AudioClip>("Music/MinimapMusic"));
            GameObject back = Make.Object("BackButton", minimap.transform, typeof(RectTransform), typeof(Image), typeof(Button));
            // The method group is passed directly, so a click calls GotoCollectionScene with no
            // arguments.
            back.GetComponent<Button>().onClick.AddListener(viewModel.GotoCollectionScene);
        }
    }
}
