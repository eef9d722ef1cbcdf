/*
 * PlayMaker action that grants the starting coins at most once per save: if neither grant key is
 * in the coin transactions, it records the grant, saves, sends coin analytics and broadcasts the
 * new coin total. Both branches finish, including when save data is unavailable.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Collection")]
	public class AddNewPlayerCoinsMaybeAction : CollectionAction
	{
		private const string OldNewCoinsGuid = "e474d574";

		private const string NewCoinsGuid = "NewGame";

		public override void OnEnter()
		{
			base.OnEnter();
			if (saveService != null && saveService.playerData != null)
			{
				LannodexPlayerData playerData = saveService.playerData;
				bool hasOldNewCoins = playerData.coinTransactions.ContainsKey(OldNewCoinsGuid);
				bool hasNewCoins = playerData.coinTransactions.ContainsKey(NewCoinsGuid);
				// Either key counts as already granted, so a save holding only the other key is
				// not granted again.
				if (!hasOldNewCoins && !hasNewCoins)
				{
					int newUserCoins = GameConstants.GetInt("NEW_USER_COINS");
					playerData.AddCoinTransaction(NewCoinsGuid, newUserCoins);
					saveService.Save(true);
					Sony.Analytics.Coins_Event(CoinEffector.NEWPLAYER, newUserCoins, string.Empty);
					MivilinInventory.DispatchCoinCountChanged(playerData.GetCoins());
				}
				Finish();
			}
			else
			{
				Finish();
			}
		}
	}
}
