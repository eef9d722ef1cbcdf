// The "TitleScene" builders (see Builders): the title scene "LannodexTitle" with the boot objects the first scene held
// (the SonyInitializer object, LannodexDynamoDB, TransactionalManager), the prefabs the [RuntimeInitializeOnLoadMethod]
// code loads (LannodexSaveService, RewardSystemService, Loading/LoadingScreen), "EmptyScene", and the title's popups.
using System;
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;
using Sony;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lannodex.Start
{
    /// <summary>
    /// Each builder runs when Host asks for its scene or prefab by name, so the order of the
    /// Register calls sets no order of building; the prefab lambdas are the factories Host calls
    /// for those names.
    /// </summary>
    public static class TitleScene
    {
        public static void Register()
        {
            Host.RegisterScene(Program.FirstScene, BuildTitle);
            // The empty scene's builder adds nothing, so loading it leaves only whatever outlives
            // the scene change.
            Host.RegisterScene("EmptyScene", () => { });
            Host.RegisterPrefab("LannodexSaveService", () =>
            {
                GameObject go = Make.Object("LannodexSaveService");
                // The mission database is loaded from Resources by name; Unity's Resources.Load
                // gives null when no asset has that name, and then the field is set to null.
                Make.Set(go.AddComponent<LannodexSaveService>(), "m_missionDatabase", Resources.Load<MissionDatabase>("MissionDatabase"));
                return go;
            });
            Host.RegisterPrefab("RewardSystemService", () =>
            {
                GameObject go = Make.Object("RewardSystemService");
                Make.Set(go.AddComponent<RewardSystemService>(), "m_rewardDatabase", Resources.Load<RewardDatabase>("RewardDatabase"));
                return go;
            });
            Host.RegisterPrefab("Loading/LoadingScreen", () =>
            {
                GameObject go = Make.Object("LoadingScreen");
                // The loading screen's root carries the loader and its own CanvasGroup as the UI
                // blocker, while the child Iris holds a second CanvasGroup and the Animator that
                // the AnimatorPopup drives.
                LoadingScreenLoader loader = go.AddComponent<LoadingScreenLoader>();
                GameObject iris = Make.Object("Iris", go.transform, typeof(CanvasGroup), typeof(Animator));
                AnimatorPopup popup = iris.AddComponent<AnimatorPopup>();
                Make.Set(popup, "canvasGroup", iris.GetComponent<CanvasGroup>());
                Make.Set(loader, "popup", popup);
                Make.Set(loader, "uiBlocker", go.AddComponent<CanvasGroup>());
                return go;
            });
            // The two popups are registered by name, so each is built only when something asks
            // Popups for that name.
            Popups.Register("AgeGatePopup", BuildAgeGatePopup);
            Popups.Register("ExitPopup", BuildExitPopup);
        }

        static void BuildTitle()
        {
            // The first scene's boot objects: SonyInitializer reads its siblings in Awake, so it is added last.
            GameObject sony = Make.Object("SonyInitializer", null, typeof(SonyLog), typeof(GameConstants), typeof(Analytics),
                typeof(Advertising), typeof(SonyUtility), typeof(Deeplinks), typeof(IapVerification), typeof(IAM), typeof(LocalNotifications));
            // These three objects are children of the SonyInitializer object, so they already
            // exist when its Awake runs below.
            Make.Object("SwrveComponent", sony.transform, typeof(SwrveComponent));
            Make.Object("LannodexDynamoDB", sony.transform, typeof(LannodexDynamoDB));
            Make.Object("TransactionalManager", sony.transform, typeof(TransactionalManager));
            // Unity runs Awake inside AddComponent when the object is active, so every sibling
            // component and child added above is already in place at that moment.
            sony.AddComponent<SonyInitializer>();

            Make.Object("EventSystem", null, typeof(EventSystem));
            GameObject canvas = Make.Object("TitleCanvas", null, typeof(Canvas));
            TitleScreenController title = canvas.AddComponent<TitleScreenController>();
            Button play = Make.Object("PlayButton", canvas.transform, typeof(Image), typeof(Button)).GetComponent<Button>();
            // Label adds a child named after the localization id, so the play button's text object
            // is called Title_Play.
            Label(play.transform, "Title_Play");
            Make.Set(title, "m_playButton", play);
            GameObject facebook = Make.Object("FacebookButton", canvas.transform, typeof(Image), typeof(Button));
            // ShareButton deactivates the button while FacebookShareButton and its fields are set
            // up, then restores the button's earlier active state.
            ServicesScene.ShareButton(facebook);
            Make.Set(title, "m_facebookButton", facebook.GetComponent<Button>());
            Make.Set(title, "m_loadingIndicator", Make.Object("LoadingIndicator", canvas.transform));
            GameObject splash = Make.Object("Splash", canvas.transform, typeof(Image));
            // The splash is created inactive and handed to the title controller, which decides
            // when it appears.
            splash.SetActive(false);
            Make.Set(title, "spaSplash", splash);
            // The debug tools get the boot object, the canvas, the play button and the splash.
            DebugTools.Title(sony, canvas.transform, play, splash);
        }

        /// <summary>The age gate: a number pad whose keys call AddNumber(n) and Backspace (wired in the Editor), the age field, OK.</summary>
        static GameObject BuildAgeGatePopup()
        {
            // Both popups use the same root (a CanvasGroup plus an Animator), and the CanvasGroup
            // is also handed to the popup's canvasGroup field.
            GameObject go = Make.Object("AgeGatePopup", null, typeof(CanvasGroup), typeof(Animator));
            AgeGatePopup popup = go.AddComponent<AgeGatePopup>();
            Make.Set(popup, "canvasGroup", go.GetComponent<CanvasGroup>());
            Make.Set(popup, "m_ageInput", Make.Object("AgeInput", go.transform, typeof(InputField)).GetComponent<InputField>());
            Label(go.transform, "AgeGate_Title");
            Make.Set(popup, "m_okayButton", Make.Object("OkayButton", go.transform, typeof(Button)).GetComponent<Button>());
            // Transform.Find looks up the direct child named OkayButton, the button made just
            // above, so its label becomes a child of that button.
            Label(popup.transform.Find("OkayButton"), "AgeGate_Okay");
            for (int n = 0; n <= 9; n++)
            {
                // The loop variable is copied on each pass because a C# for loop shares one
                // variable across all passes: without the copy every key would call AddNumber(10),
                // while with it Number3 calls AddNumber(3).
                int number = n;
                Make.Object("Number" + n, go.transform, typeof(Button)).GetComponent<Button>().onClick.AddListener(() => popup.AddNumber(number));
            }
            Make.Object("Backspace", go.transform, typeof(Button)).GetComponent<Button>().onClick.AddListener(popup.Backspace);
            return go;
        }

        static GameObject BuildExitPopup()
        {
            GameObject go = Make.Object("ExitPopup", null, typeof(CanvasGroup), typeof(Animator));
            ExitPopup popup = go.AddComponent<ExitPopup>();
            Make.Set(popup, "canvasGroup", go.GetComponent<CanvasGroup>());
            Label(go.transform, "Exit_Title");
            Label(go.transform, "Exit_Body");
            Make.Set(popup, "confirmButton", Make.Object("ConfirmButton", go.transform, typeof(Button)).GetComponent<Button>());
            Make.Set(popup, "closeButton", Make.Object("CancelButton", go.transform, typeof(Button)).GetComponent<Button>());
            // These lookups rely on the child names given above; a renamed button makes Find
            // return null.
            Label(popup.transform.Find("ConfirmButton"), "Exit_Confirm");
            Label(popup.transform.Find("CancelButton"), "Exit_Cancel");
            // The exit popup is the only popup here set to close on the device's back button.
            popup.dismissOnBackButton = true;
            return go;
        }
    
        /// <summary>A text whose UITextLocalizer shows localization id `id`.</summary>
        static void Label(Transform parent, string id)
        {
            // The text object takes the id as its name and the localizer's m_id gets the same id,
            // for example Exit_Body.
            Make.Set(Make.Object(id, parent, typeof(Text), typeof(UITextLocalizer)).GetComponent<UITextLocalizer>(), "m_id", id);
        }
    }
}
