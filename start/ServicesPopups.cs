// The services' popups (lives, coins, store, Facebook, friends, support), as the PopupService prefab held
// them: the coin store with its three layouts of six packs, the purchase results, the Facebook reward, the heart
// refill, the mailbox and send-lives lists, the friends' leaderboard and a friend's info, the no-internet notice. Registered after the map's own list, so a key here replaces a plain entry.
using System;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace Lannodex.Start
{
    /// <summary>
    /// Register adds each services popup to the popup list through Popups.Register. It registers
    /// the list-item prefabs (mail, send-lives and leaderboard rows) straight with
    /// Host.RegisterPrefab, so those never get a PopupConfig. Each builder runs later, when its
    /// path is loaded. A builder creates the popup component with Make.Popup, adds child objects
    /// through Child and fills private fields by name with Make.Set. The builders that load an item
    /// prefab through Resources rely on Register having already registered that item's path.
    /// </summary>
    public static class ServicesPopups
    {
        public static void Register()
        {
            // Most entries pass cache: false. Only the Facebook connect popup and the no-internet
            // popup keep the default of true.
            Popups.Register("CoinStorePopup", BuildCoinStore, cache: false);
            Popups.Register("PurchaseSuccessPopup", () => Make.Popup<PurchaseSuccessPopup>("PurchaseSuccessPopup").gameObject, cache: false);
            Popups.Register("FacebookConnectPopup", () => Make.Popup<ConfirmCancelPopup>("FacebookConnectPopup").gameObject);
            Popups.Register("FacebookLoginRewardPopup", () => Make.Popup<PurchaseSuccessPopup>("FacebookLoginRewardPopup").gameObject, cache: false);
            Popups.Register("PurchaseFailPopup", () =>
            {
                ExtraClosePopup popup = Make.Popup<ExtraClosePopup>("PurchaseFailPopup");
                // The fail popup's close buttons are a one-element array holding a new OkButton
                // child.
                Make.Set(popup, "m_closeButtons", new[] { Child<Button>(popup, "OkButton", typeof(Image), typeof(Button)) });
                return popup.gameObject;
            }, cache: false);
            Popups.Register("MultiPurchaseSuccessPopup", () =>
            {
                MultiPurchaseSuccessPopupView popup = Make.Popup<MultiPurchaseSuccessPopupView>("MultiPurchaseSuccessPopup");
                Make.Set(popup, "m_iconDb", Resources.Load<IconDatabase>("IconDatabase"));
                // Four booster slots are built. BoosterObjects returns an Array of the popup's
                // private nested type, which Make.Set stores as it is.
                Make.Set(popup, "m_boosterObjects", BoosterObjects(popup, 4));
                return popup.gameObject;
            }, cache: false);
            Popups.Register("MailboxPopup", BuildMailbox, cache: false);
            Popups.Register("FbNoInternetPopup", () =>
            {
                ClosePopup popup = Make.Popup<ClosePopup>("FbNoInternetPopup");
                Make.Set(popup, "closeButton", Make.Button("closeButton", popup.transform));
                return popup.gameObject;
            });
            Popups.Register("SendLivesPopup", BuildSendLives, cache: false);
            // Item prefabs go to Host only, with no PopupConfig. Their Services/ paths are the
            // ones the builders below pass to Resources.Load.
            Host.RegisterPrefab("Services/MailItem", () =>
            {
                GameObject go = Make.Object("MailItem", null, typeof(RectTransform), typeof(MailItem));
                Make.Set(go.GetComponent<MailItem>(), "m_button", Child<Button>(go.GetComponent<MailItem>(), "MailButton", typeof(RectTransform), typeof(Image), typeof(Button)));
                return go;
            });
            Host.RegisterPrefab("Services/SendLivesItem", () =>
            {
                GameObject go = Make.Object("SendLivesItem", null, typeof(RectTransform), typeof(SendLivesItem));
                SendLivesItem item = go.GetComponent<SendLivesItem>();
                Toggle toggle = Child<Toggle>(item, "FriendToggle", typeof(RectTransform), typeof(Image), typeof(Toggle));
                toggle.onValueChanged.AddListener(item.HandleToggleClicked);
                Make.Set(item, "m_toggleItem", toggle);
                return go;
            });
            Popups.Register("BuyHeartRefillPopup", () => Make.Popup<BuyHeartRefillPopup>("BuyHeartRefillPopup").gameObject, cache: false);
            Popups.Register("LeaderboardPopup", BuildLeaderboard, cache: false);
            Popups.Register("LeaderboardUserInfoPopup", () => Make.Popup<LannodexLeaderboardUserInfoPopup>("LeaderboardUserInfoPopup").gameObject, cache: false);
            // The leaderboard row prefab is a bare RectTransform with a LeaderboardItem; unlike
            // the mail and send-lives items, it gets no child button or toggle.
            Host.RegisterPrefab("Services/LeaderboardItem", () => Make.Object("LeaderboardItem", null, typeof(RectTransform), typeof(LeaderboardItem)));
            ServicesFriendScene.Register();
        }

        /// <summary>LannodexLeaderboardPopup: the player's own row, the friends' rows (LeaderboardItem prefab) under a list,
        /// the no-friends area with its Facebook button, the message.</summary>
        static GameObject BuildLeaderboard()
        {
            LannodexLeaderboardPopup popup = Make.Popup<LannodexLeaderboardPopup>("LeaderboardPopup");
            Transform info = Make.Object("PlayerInfoArea", popup.transform, typeof(RectTransform)).transform;
            Make.Set(popup, "m_leaderboardPlayerInfoArea", info);
            // The player's own row is a LeaderboardItem made under PlayerInfoArea, next to the
            // FriendsList parent that the friends' rows go under.
            Make.Set(popup, "m_leaderboardPlayer", Child<LeaderboardItem>(info.GetComponent<RectTransform>(), "PlayerRow", typeof(RectTransform), typeof(LeaderboardItem)));
            Make.Set(popup, "m_leaderboardItemParent", Make.Object("FriendsList", info, typeof(RectTransform), typeof(VerticalLayoutGroup)).transform);
            // This load works because Register registers Services/LeaderboardItem in the same call
            // that makes this builder reachable.
            Make.Set(popup, "m_leaderboardItem", Resources.Load<LeaderboardItem>("Services/LeaderboardItem"));
            Transform noFriends = Make.Object("NoFriends", popup.transform, typeof(RectTransform)).transform;
            Make.Set(popup, "m_leaderboardNoFriends", noFriends);
            Make.Set(popup, "m_facebookButton", Child<Button>(noFriends.GetComponent<RectTransform>(), "m_facebookButton", typeof(RectTransform), typeof(Image), typeof(Button)));
            return popup.gameObject;
        }

        /// <summary>The settings popup's Facebook button shows its state ("Connect", "Log Out"…) with FacebookButton on it.</summary>
        public static void SettingsFacebookButton(MivilinSettingsPopup popup)
        {
            // The caller supplies the settings popup. The button gets a Label text child and a
            // FacebookButton component before it is stored in m_facebookButton.
            Button button = Child<Button>(popup, "m_facebookButton", typeof(RectTransform), typeof(Image), typeof(Button));
            Make.Object("Label", button.transform, typeof(RectTransform), typeof(Text));
            button.gameObject.AddComponent<FacebookButton>();
            Make.Set(popup, "m_facebookButton", button);
        }

        /// <summary>CoinStorePopup: a header, a background and the three button grids (CONTROL, A, B), six packs each.</summary>
        static GameObject BuildCoinStore()
        {
            CoinStorePopup popup = Make.Popup<CoinStorePopup>("CoinStorePopup");
            // There are three grids, ButtonGrid0 to ButtonGrid2 in array order, each with six
            // purchasing buttons named CoinPack1 to CoinPack6, so 18 buttons in all. That array
            // order is what m_buttonGrids receives.
            var grids = new Transform[3];
            for (int g = 0; g < grids.Length; g++)
            {
                grids[g] = Make.Object("ButtonGrid" + g, popup.transform, typeof(RectTransform)).transform;
                for (int i = 0; i < 6; i++)
                    Make.Object("CoinPack" + (i + 1), grids[g], typeof(RectTransform), typeof(Image), typeof(Button), typeof(MivilinPurchasingButton));
            }
            Make.Set(popup, "m_buttonGrids", grids);
            return popup.gameObject;
        }

        /// <summary>MailboxPopup: the list of friends' requests (MailItem prefab in a grid), send lives, Facebook.</summary>
        static GameObject BuildMailbox()
        {
            MailboxPopup popup = Make.Popup<MailboxPopup>("MailboxPopup");
            Make.Set(popup, "m_mailItemPrefab", Resources.Load<MailItem>("Services/MailItem"));
            Make.Set(popup, "m_mailGrid", Child<GridLayoutGroup>(popup, "MailGrid", typeof(RectTransform), typeof(GridLayoutGroup)));
            return popup.gameObject;
        }

        /// <summary>SendLivesPopup: the friends (SendLivesItem prefab in a grid), select all, and the send button wired to
        /// HandleSendLivesButtonClick as in the Editor.</summary>
        static GameObject BuildSendLives()
        {
            SendLivesPopup popup = Make.Popup<SendLivesPopup>("SendLivesPopup");
            Make.Set(popup, "m_sendLivesItemPrefab", Resources.Load<SendLivesItem>("Services/SendLivesItem"));
            Make.Set(popup, "m_sendLivesGrid", Child<GridLayoutGroup>(popup, "FriendsGrid", typeof(RectTransform), typeof(GridLayoutGroup)));
            Button send = Child<Button>(popup, "SendLivesButton", typeof(RectTransform), typeof(Image), typeof(Button));
            send.onClick.AddListener(popup.HandleSendLivesButtonClick);
            Make.Set(popup, "m_sendLivesButton", send);
            return popup.gameObject;
        }

        static Array BoosterObjects(MultiPurchaseSuccessPopupView popup, int count)
        {
            // BoosterUIObject is a non-public nested type, so it is found by name with reflection
            // and filled field by field. If the type is renamed or made public, GetNestedType
            // gives null and Array.CreateInstance throws. If boosterParentObject, boosterImage or
            // boosterQty is renamed, GetField gives null and SetValue throws.
            Type type = typeof(MultiPurchaseSuccessPopupView).GetNestedType("BoosterUIObject", System.Reflection.BindingFlags.NonPublic);
            Array objects = Array.CreateInstance(type, count);
            for (int i = 0; i < count; i++)
            {
                GameObject booster = Make.Object("Booster" + (i + 1), popup.transform, typeof(RectTransform));
                // Each slot's root starts inactive. Index i is named Booster(i+1), so index 0
                // becomes Booster1, with an Icon image and a Quantity text under it.
                booster.SetActive(false);
                object value = Activator.CreateInstance(type);
                type.GetField("boosterParentObject").SetValue(value, booster);
                type.GetField("boosterImage").SetValue(value, Make.Object("Icon", booster.transform, typeof(RectTransform), typeof(Image)).GetComponent<Image>());
                type.GetField("boosterQty").SetValue(value, Make.Object("Quantity", booster.transform, typeof(RectTransform), typeof(Text)).GetComponent<Text>());
                objects.SetValue(value, i);
            }
            return objects;
        }

        /// <summary>
        /// Creates a child called name under the parent's transform with the given component types
        /// and returns its T. T must be one of those types, or GetComponent gives null.
        /// </summary>
        static T Child<T>(Component parent, string name, params Type[] components) where T : Component
        {
            return Make.Object(name, parent.transform, components).GetComponent<T>();
        }
    }
}
