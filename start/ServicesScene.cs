// The services' objects in the scenes, added by one hook line in each scene's builder: on the collection
// map the free-coins video button (RewardedAdFreeCoins) beside the rewards sequence it pops, the live-ops sale buttons
// (IamSaleButton, IamLocationSaleButton), the friends' leaderboard button and the help center (ZDKUI); on the title the Facebook button's label and gift
// (FacebookShareButton).
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

namespace Lannodex.Start
{
    public static class ServicesScene
    {
        /// <summary>The collection map's HUD: the free-coins video button (hidden until an ad is ready), the sale button and
        /// the leaderboard button.</summary>
        public static void Collection(GameObject hud)
        {
            GameObject freeCoins = Make.Object("RewardedAdFreeCoins", hud.transform, typeof(RectTransform));
            // Kept inactive while the component is added and its fields are set. Unity runs Awake
            // and OnEnable on an inactive object only when it is activated, so they see the fields
            // filled.
            freeCoins.SetActive(false);
            RewardedAdFreeCoins ad = freeCoins.AddComponent<RewardedAdFreeCoins>();
            Make.Set(ad, "videoBtn", Make.Button("VideoButton", freeCoins.transform));
            // GetComponentInChildren looks at the HUD and its active children and gives null if
            // none holds a RewardsSequenceHud, so the rewards sequence must already be built under
            // the HUD.
            Make.Set(ad, "m_rewardSequenceHud", hud.GetComponentInChildren<RewardsSequenceHud>());
            freeCoins.SetActive(true);

            // the live-ops sale (IAM_SALEBTN_TRIGGER): a button it binds itself and its countdown
            GameObject sale = Make.Object("IamSaleButton", hud.transform, typeof(RectTransform));
            // The same order as the free-coins button: fields first, activation last.
            sale.SetActive(false);
            IamSaleButton saleButton = sale.AddComponent<IamSaleButton>();
            Make.Object("SaleButton", sale.transform, typeof(RectTransform), typeof(Image), typeof(Button));
            Make.Set(saleButton, "timerLabel", Make.Object("timerLabel", sale.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
            sale.SetActive(true);

            // the friends' leaderboard (HandleLeaderboardButtonClicked, wired in the Editor)
            Button leaderboard = Make.Button("LeaderboardButton", hud.transform);
            // The CollectionHudManager must sit on the HUD object itself. Otherwise GetComponent
            // gives null and this line throws.
            leaderboard.onClick.AddListener(hud.GetComponent<CollectionHudManager>().HandleLeaderboardButtonClicked);
        }

        /// <summary>The new-location sale button: its art (shown while the sale runs) holding the button and the countdown.</summary>
        public static IamLocationSaleButton LocationSaleButton(Transform hud)
        {
            GameObject go = Make.Object("IamLocationSaleButton", hud, typeof(RectTransform));
            // Inactive until every field is set, so the component's Awake sees them.
            go.SetActive(false);
            IamLocationSaleButton sale = go.AddComponent<IamLocationSaleButton>();
            GameObject art = Make.Object("m_artParent", go.transform, typeof(RectTransform));
            Make.Set(sale, "m_artParent", art.GetComponent<RectTransform>());
            Make.Set(sale, "m_saleButton", Make.Button("m_saleButton", art.transform));
            Make.Set(sale, "m_timerLabel", Make.Object("m_timerLabel", art.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
            go.SetActive(true);
            return sale;
        }

        /// <summary>FacebookShareButton on the title's Facebook button (TitleScreenController binds its click): its label
        /// (Connect, Connecting, Share) and the gift icon.</summary>
        public static void ShareButton(GameObject button)
        {
            bool active = button.activeSelf;
            // Deactivated for the setup, then put back to the state it had rather than forced on,
            // so a hidden button stays hidden.
            button.SetActive(false);
            FacebookShareButton share = button.AddComponent<FacebookShareButton>();
            Make.Set(share, "m_buttonText", Make.Object("Label", button.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
            Make.Set(share, "m_giftIcon", Make.Object("GiftIcon", button.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
            button.SetActive(active);
        }

        /// <summary>The help center (ZDKUI over the Zendesk SDK): its panels, tabs, ticket editor and the prefabs it fills
        /// lists with; the article view's back button and the ticket editor's send and back buttons call the public handlers, as
        /// wired in the Editor.</summary>
        public static ZDKUI ZendeskUI(Transform parent)
        {
            GameObject go = Make.Object("ZDKUI", parent, typeof(RectTransform));
            go.SetActive(false);
            ZDKUI ui = go.AddComponent<ZDKUI>();
            Make.Set(ui, "zdk", go.AddComponent<UnityZDK>());
            Make.Set(ui, "inputBlocker", UI<Image>("InputBlocker", go.transform, false));
            GameObject helpCenter = Make.Object("HelpCenter", go.transform, typeof(RectTransform));
            // It stays inactive after the root is activated at the end, since its own active flag
            // is false.
            helpCenter.SetActive(false);
            Make.Set(ui, "helpCenter", helpCenter);
            Make.Set(ui, "closeBtn", TextButton("CloseButton", "Close", helpCenter.transform));
            // the tabs' labels are restyled before the help center shows, so they sit outside it
            Make.Set(ui, "helpCenterButton", TextButton("HelpCenterButton", "Help Center", go.transform));
            Make.Set(ui, "ticketsButton", TextButton("TicketsButton", "My Tickets", go.transform));
            // Each field gets its own new style, so changing one at run time leaves the other
            // seven as they are.
            foreach (string style in new[] { "buttonEnabledStyle", "buttonDisabledStyle", "categoryStyle", "sectionStyle", "articleStyle", "ticketStyle", "commentUserStyle", "commentSupportStyle" })
                Make.Set(ui, style, new HCButtonStyle { textColor = Color.black, textSize = 40 });

            Transform articleList = Panel("ArticleListPanel", helpCenter.transform);
            Make.Set(ui, "articleListPanel", articleList);
            Make.Set(ui, "articlesParent", Panel("Articles", articleList));
            Transform articleView = Panel("ArticleViewPanel", helpCenter.transform);
            Make.Set(ui, "articleViewPanel", articleView);
            Make.Set(ui, "articleContent", Panel("ArticleContent", articleView));
            TextButton("ArticleBackButton", "Back", articleView).onClick.AddListener(ui.OnArticleBackButtonClicked);
            Transform ticketList = Panel("TicketListPanel", helpCenter.transform);
            Make.Set(ui, "ticketListPanel", ticketList);
            Make.Set(ui, "ticketParent", Panel("Tickets", ticketList));
            Make.Set(ui, "btnNewTicket", TextButton("NewTicketButton", "New Ticket", ticketList));
            Transform ticketView = Panel("TicketViewPanel", helpCenter.transform);
            Make.Set(ui, "ticketViewPanel", ticketView);
            Make.Set(ui, "ticketContent", Panel("TicketContent", ticketView));
            Make.Set(ui, "ticketInputField", UI<InputField>("TicketInput", ticketView, true));
            Button back = TextButton("TicketBackButton", "Back", ticketView);
            back.onClick.AddListener(ui.OnTicketBackButonClicked);
            Make.Set(ui, "ticketBackButton", back);
            Button send = TextButton("TicketSendButton", "Send", ticketView);
            send.onClick.AddListener(ui.OnTicketSendButtonClicked);
            Make.Set(ui, "ticketSendButton", send);

            // the prefabs the lists are filled from
            Transform prefabs = Make.Object("Prefabs", go.transform, typeof(RectTransform)).transform;
            // On a hidden parent the templates never show, while their own active flag stays true,
            // so copies made from them and placed elsewhere are active.
            prefabs.gameObject.SetActive(false);
            GameObject hcButton = TextButton("HCButton", null, prefabs).gameObject;
            Make.Set(ui, "hcButtonPrefab", hcButton);
            Make.Set(ui, "hcContentPrefab", Panel("HCContent", prefabs).gameObject);
            Make.Set(ui, "hcRulePrefab", UI<Image>("HCRule", prefabs, false).gameObject);
            GameObject ticketButton = TextButton("TicketButton", null, prefabs).gameObject;
            UI<Text>("Date", ticketButton.transform, false);
            Make.Set(ui, "ticketButtonPrefab", ticketButton);
            GameObject comment = UI<Image>("TicketComment", prefabs, false).gameObject;
            UI<Text>("Lbl - Author", comment.transform, false);
            UI<Text>("Lbl - Comment", comment.transform, false);
            Make.Set(ui, "ticketComment", comment);
            // Set as the Text component, unlike the other prefabs, which are set as GameObjects.
            Make.Set(ui, "articleTextPrefab", UI<Text>("ArticleText", prefabs, false));
            // Activated last, so ZDKUI's Awake finds every field set.
            go.SetActive(true);
            return ui;
        }

        /// <summary>
        /// image adds an Image ahead of T. Keep it false when T is itself a Graphic such as Image
        /// or Text: a GameObject holds only one Graphic, so a second one is not added.
        /// </summary>
        static T UI<T>(string name, Transform parent, bool image) where T : Component
        {
            GameObject go = Make.Object(name, parent, typeof(RectTransform));
            if (image)
                go.AddComponent<Image>();
            return go.AddComponent<T>();
        }

        /// <summary>A button (Image, Button) with its label "Lbl" reading its words (none for the list buttons ZDKUI labels).</summary>
        static Button TextButton(string name, string words, Transform parent)
        {
            Button button = UI<Button>(name, parent, true);
            // The label is a child because the button's object already holds its Image, and one
            // object takes only one Graphic.
            UI<Text>("Lbl", button.transform, false).text = words;
            return button;
        }

        static Transform Panel(string name, Transform parent)
        {
            // The VerticalLayoutGroup stacks whatever is put under the panel from top to bottom.
            return Make.Object(name, parent, typeof(RectTransform), typeof(VerticalLayoutGroup)).transform;
        }
    }
}
