// The "CollectionFriend" scene: a friend's village, read only, reached from the leaderboard's friend info.
// CollectionFriendController loads the friend's record from the game's server and shows its location's background and
// its characters on a placemat (as on the map, without picking up or storing); Back returns to the map.
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lannodex.Start
{
    public static class ServicesFriendScene
    {
        public const string Name = "CollectionFriend";

        public static void Register()
        {
            StandIn.Host.RegisterScene(Name, Build);
        }

        static void Build()
        {
            Camera camera = Make.Object("Main Camera", null, typeof(Camera)).GetComponent<Camera>();
            Make.Object("EventSystem", null, typeof(EventSystem));
            GameObject services = Make.Object("Services");
            Make.Object("LannodexSpineBuilder", services.transform, typeof(LannodexSpineBuilder));

            GameObject canvas = Make.Object("Canvas", null, typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
            canvas.GetComponent<Canvas>().worldCamera = camera;
            RawImage background = Make.Object("BackgroundImage", canvas.transform, typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>();

            // the placemat, as on the map
            PlacematViewModel placematViewModel = CollectionScene.Placemat(canvas.transform);

            // the friend's name, rank, level and picture, the back button, the spinner until the record arrives
            GameObject hud = Make.Object("FriendHud", canvas.transform, typeof(RectTransform));
            GameObject go = Make.Object("CollectionFriendController");
            go.SetActive(false);
            CollectionFriendController controller = go.AddComponent<CollectionFriendController>();
            Make.Set(controller, "m_backButton", Make.Button("BackButton", hud.transform));
            Make.Set(controller, "mivilinDatabase", Resources.Load<MivilinDatabase>("NpcDatabase"));
            Make.Set(controller, "m_userName", Make.Object("m_userName", hud.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
            Make.Set(controller, "m_userRank", Make.Object("m_userRank", hud.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
            Make.Set(controller, "m_userLevel", Make.Object("m_userLevel", hud.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
            Make.Set(controller, "m_userFBSprite", Make.Object("m_userFBSprite", hud.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
            Make.Set(controller, "m_loadingIndicator", Make.Object("LoadingIndicator", hud.transform, typeof(RectTransform)));
            Make.Set(controller, "m_placematViewModel", placematViewModel);
            Make.Set(controller, "m_backgroundRawImage", background);
            go.SetActive(true);
        }
    }
}
