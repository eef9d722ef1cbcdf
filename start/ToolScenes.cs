// The template's and the tools' scenes (see Builders): the ExampleProject title "Title" (its play button loads
// "Worldmap") and "Worldmap" (no class of the game belongs to it: its camera only), and one scene for each harness
// component no code loads, named after it: PopupPlaygroundController (key L loads "Title"), LoadAllLevelsTest,
// BossAnimationTestRunner, LannodexGameplayHudTester, FacebookTester, IAPExample (OnGUI), DynamoLookupPresenter.
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using QuameVio.Purchasing.Example;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lannodex.Start
{
    public static class ToolScenes
    {
        public static void Register()
        {
            Host.RegisterScene("Title", BuildTitle);
            Host.RegisterScene("Worldmap", () => Make.Object("Main Camera", null, typeof(Camera)));
            Host.RegisterScene("PopupPlaygroundController", BuildPopupPlayground);
            Host.RegisterScene("LoadAllLevelsTest", () => Make.Object("LoadAllLevelsTest", null, typeof(LoadAllLevelsTest)));
            Host.RegisterScene("BossAnimationTestRunner", () =>
                Make.Object("BossAnimationTestRunner", null, typeof(BossAnimationLoader), typeof(BossAnimationTestRunner)));
            Host.RegisterScene("LannodexGameplayHudTester", () =>
                Make.Set(Make.Object("LannodexGameplayHudTester", null, typeof(LannodexGameplayHudTester)).GetComponent<LannodexGameplayHudTester>(), "m_hud", GameplayHud.Build()));
            Host.RegisterScene("FacebookTester", BuildFacebookTester);
            Host.RegisterScene("IAPExample", () => Make.Object("IAPExample", null, typeof(IAPExample)));
            Host.RegisterScene("DynamoLookupPresenter", BuildDynamoLookup);
        }

        static GameObject Canvas(string name)
        {
            Make.Object("Main Camera", null, typeof(Camera));
            Make.Object("EventSystem", null, typeof(EventSystem));
            return Make.Object(name, null, typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
        }

        static Text Text(string name, Transform parent)
        {
            return Make.Object(name, parent, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
        }

        static void BuildTitle()
        {
            GameObject canvas = Canvas("TitleCanvas");
            var title = canvas.AddComponent<QuameVio.ExampleProject.TitleScreenController>();
            Make.Set(title, "playButton", Make.Button("PlayButton", canvas.transform));
        }

        static void BuildPopupPlayground()
        {
            GameObject canvas = Canvas("PopupPlayground");
            var playground = canvas.AddComponent<PopupPlaygroundController>();
            Make.Set(playground, "activePopupLabel", Text("ActivePopupLabel", canvas.transform));
            Make.Set(playground, "leftButton", Make.Button("LeftButton", canvas.transform));
            Make.Set(playground, "rightButton", Make.Button("RightButton", canvas.transform));
            Make.Set(playground, "toggleButton", Make.Button("ToggleButton", canvas.transform));
        }

        /// <summary>The log text and a Login button wired to DoLogin in the Editor.</summary>
        static void BuildFacebookTester()
        {
            GameObject canvas = Canvas("FacebookTester");
            var tester = canvas.AddComponent<FacebookTester>();
            Make.Set(tester, "m_fbLog", Text("FbLog", canvas.transform));
            Make.Button("LoginButton", canvas.transform).onClick.AddListener(tester.DoLogin);
        }

        /// <summary>The id field, the output text and two buttons wired to LookupViaPlayerId / LookupViaFacebookId in the Editor.</summary>
        static void BuildDynamoLookup()
        {
            GameObject canvas = Canvas("DynamoLookup");
            var presenter = canvas.AddComponent<DynamoLookupPresenter>();
            Make.Set(presenter, "m_idInputField", Make.Object("IdInputField", canvas.transform, typeof(RectTransform), typeof(InputField)).GetComponent<InputField>());
            Make.Set(presenter, "m_outputText", Text("OutputText", canvas.transform));
            Make.Button("PlayerIdButton", canvas.transform).onClick.AddListener(presenter.LookupViaPlayerId);
            Make.Button("FacebookIdButton", canvas.transform).onClick.AddListener(presenter.LookupViaFacebookId);
        }
    }
}
