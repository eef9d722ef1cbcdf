using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;
using FullInspector;
using Facebook.Unity;
using UnityEngine.Networking;
using Sony;
using QuameVio.Lannodex;

public class LannodexDynamoDB : MonoBehaviour {

	public static LannodexDynamoDB Instance { get; private set; }

	const string gamecode = "Lannodex";
	const string getPlayerDataEP = "/prod/getplayerdata";
	const string getPlayerDataFacebookEP = "/prod/getplayerdatabyfacebookid";
	const string savePlayerDataEP = "/prod/setplayerdata";
	const string getPlayerGiftsEP = "/prod/getgiftsforplayer";
	const string givePlayerGiftsEP = "/prod/givegifttoplayer";
	const string getChallengeTopNPlayersEP = "/prod/getchallengetopnplayers";
	const string getChallengeRankForPlayerEP = "/prod/getchallengerankforplayer";
	const string setChallengeScoreForPlayerEP = "/prod/setchallengescoreforplayer";
	System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
	// key is playerid, value is playerdata from the database
	private Dictionary<string,LannodexPlayerData> playerDataCache = new Dictionary<string,LannodexPlayerData>();
	// key is playerid, value is Time.time at the time of caching
	private Dictionary<string,int> playerDataCacheTimes = new Dictionary<string,int>();
	// seconds a cached entry is considered valid
	private int cacheTTL = 3600; // 3600 seconds is 1 hour

	private string curTimeStr { get { return ((int)(DateTime.UtcNow - epochStart).TotalSeconds).ToString(); } }

	void Awake()
	{
		LogIt.Log("PRODUCTION: LannodexDynamoDB is using the LannodexPlayers table");

		if (Instance == null) {
			Instance = this;
		}
	}

	#region player data

	public class PlayerDataContainer
	{
		public LannodexPlayerData playerdata;
	}

	#region save player data

	/*
	 * @param playerdata
	 * 		The Playerdata class containing the data you are trying to save
	 * @param callback
	 * 		Code that runs after the DB operation resolves. we send a bool of whether the save operation ran
	 * 		without errors or not, but this does not mean that the data was valid or received by the DB
	 * 
	*/
	public void SavePlayer(Action<bool> callback, LannodexPlayerData playerData) {
		if (playerData == null) {
			LogIt.Error("LannodexDynamoDB", "null playerData");
			return;
		}
		if (string.IsNullOrEmpty(playerData.playerId)) {
			LogIt.Error("LannodexDynamoDB", "null or empty playerId");
			playerData.playerId = PlayerIdHelper.GetPlayerId();
		}
		playerDataCache[playerData.playerId] = playerData;
		StartCoroutine(SavePlayerCoroutine(callback, playerData));
	}

	IEnumerator SavePlayerCoroutine(Action<bool> callback, LannodexPlayerData playerData) {

		if (callback == null) {
			callback = (ignored) => {};
		}

		PlayerDataContainer playerDataContainer = new PlayerDataContainer(); 
		playerDataContainer.playerdata = playerData;

		string playerDataContainerJsonString = SerializationHelpers.SerializeToContent<PlayerDataContainer, JsonNetSerializer>(playerDataContainer);

		if (string.IsNullOrEmpty(playerDataContainerJsonString)) {
			LogIt.Error("LannodexDynamoDB", "null or empty playerDataContainerJsonString");
			yield break;
		}

		object decodedObject = MiniJSON.jsonDecode(playerDataContainerJsonString);
		if (decodedObject == null) {
			LogIt.Error("LannodexDynamoDB", "null decodedObject");
			yield break;
		}

		// Grab the "playerdata" top level element, which has child property: "playerdata", and get it's JSON encoded content
		Hashtable decodedHashtable = decodedObject as Hashtable;
		if (decodedHashtable == null) {
			LogIt.Error("LannodexDynamoDB", "null decodedHashtable");
			yield break;
		}

		object element = decodedHashtable["playerdata"];
		if (element == null) {
			LogIt.Error("LannodexDynamoDB", "null element");
			yield break;
		}

		playerDataContainerJsonString = MiniJSON.jsonEncode(element);

		if (string.IsNullOrEmpty(playerDataContainerJsonString)) {
			LogIt.Error("LannodexDynamoDB", "null or empty encoded playerDataContainerJsonString");
			yield break;
		}

		string playerId = playerData.playerId;
		string currentTime = curTimeStr;

		string curTimeTest1 = curTimeStr;

		string playerdata;
		if (!string.IsNullOrEmpty(playerData.facebookId)) {
			playerdata = "{\"time\":\"" + currentTime + 
				"\",\"playerid\":\""+playerId+
				"\",\"facebookId\":\"" + playerData.facebookId + 
				"\",\"playerdata\":"+playerDataContainerJsonString.Replace(" ", string.Empty)+"}";
		} else {
			if (FbService.instance.IsLoggedIn) {
				LogIt.Warn(this, "No facebookId even though player is logged in.");
			}
			playerdata = "{\"time\":\"" + currentTime + 
				"\",\"playerid\":\"" + playerId +
				"\",\"playerdata\":" + playerDataContainerJsonString.Replace(" ", string.Empty) + "}";
		}
		// Json Body Format:
		// {
		// 	"signature" 	: 	"<generated signature of playerId/time>",
		// 	"playerData" 	: 	{

		// 		"playerid" 	: 	"<playerId>",
		// 		"time" 		: 	"<unixEpochTime>"
		// 		"playerdata" : <serialized player data>
		// 	}
		// }
		string body = "{\"signature\":\"" + GenerateSignature(playerId, currentTime) + 
			"\",\"playerData\":" + playerdata + "}";

		string curTimeTest2 = curTimeStr;

		if (curTimeTest1 != curTimeTest2) {
			LogIt.Error(this, "Did this fire? If so, curTimeStr is changing in adjacent lines of code. We've already fixed it, this is just to see if what we fixed could even happen.\nVal1: "+curTimeTest1 + "\tVal2: "+curTimeTest2);
		}

		byte[] encodedBody = System.Text.Encoding.ASCII.GetBytes(body);

		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Content-Type", "application/json");
		
		WWW request = new WWW(Keys.LAMBDA_INVOC_URL + savePlayerDataEP, encodedBody, headers);

		yield return request;

		if (!string.IsNullOrEmpty(request.error)) {
			LogIt.Error("LannodexDynamoDB", "AWS: Save error...\n" + request.error);

			callback(false);
			request.Dispose();
			yield break;
		}

		//here the response is just an empty JSON object returned by the Lambda function,
		//if it is successful. (Capital O Object, just so it's clear that I didn't write just a char 0)
		if(request.text == "{}") {
			request.Dispose();
			callback(true);
			yield break;
		}

		LogIt.Error("LannodexDyanmoDB", "AWS: Save Unsuccessful\n"+request.text+"\nRequest parameters:\n"+playerId + " | " + currentTime + " | " + GenerateSignature(playerId, currentTime));
		request.Dispose();
		callback(false);
		yield break;
	}
	#endregion

	#region Load Player Data

	/*
	 * @param playerId
	 * 		The id of the player you are trying to access, or the facebook id of the player you are trying to
	 * 		load, if the 'isFacebookId' flag is set.
	 * 
	 * @param callback
	 * 		Code that runs after the DB operation resolves. We send 3 bools and the data, 
	 * 
	 * 			1. Load success - Whether the load operation ran without a web error(ex: network, no response)
	 * 			2. Is Data Found - This might be false if the player has never logged into this game.
	 * 			3. Has Response Error - Whether the server has responded to the request. If this is true, there
	 * 				was some other error. If false then had a server error.
	 * 			4. (LannodexPlayerData) This is the playerData itself, which we will must have if loadsuccess and dataExist
	 * 
	*/
	public void LoadPlayerById(Action<bool, bool, bool, LannodexPlayerData> callback, string idToLoad, bool isFacebookId, bool retry = true)
	{
		if (string.IsNullOrEmpty(idToLoad)) {
			LogIt.Error("LannodexDynamoDB", "null or empty idToLoad");
			if (callback != null) {
				callback(false, true, true, null);
			}
			return;
		}

		// If we still have the data cached, and the cache is still vaild,
		// we don't need to send a request to the database
		if (	playerDataCache.ContainsKey(idToLoad) && playerDataCacheTimes.ContainsKey(idToLoad) ) {
			int useCacheTTL = cacheTTL;
			// We just loaded our own data at the end of BubbleshooterGameController.Start, so we can use
			// a very short ttl for our playerdata cache entry.
			if (idToLoad == LannodexSaveService.Instance.playerData.playerId) {
				useCacheTTL = 60;
			}
			if ( Time.time - playerDataCacheTimes[idToLoad] < useCacheTTL ) {
				LogIt.Log("LannodexDynamoDB", "returning cached data for "+idToLoad +"\nremaining TTL: "+playerDataCacheTimes);
				if (callback != null) {
					callback(true, false, false, playerDataCache[idToLoad]);
				}
				return;
			}
		}

		LogIt.Log("Loading player data by "+(!isFacebookId?"PlayerID":"FacebookID")+" with ID "+idToLoad);
		StartCoroutine(LoadPlayerByPlayerIdCoroutine(callback, idToLoad, isFacebookId, retry));
	}

	IEnumerator LoadPlayerByPlayerIdCoroutine(Action<bool, bool, bool, LannodexPlayerData> callback, string idToLoad, bool isFacebookId, bool retry = false) {

		string currentTime = curTimeStr;

		// Json Body Format:
		// {
		// 	"signature" 	: 	"<generated signature of playerId/time>",
		// 	"playerData" 	: 	{

		// 		"playerid" 	: 	"<playerId>",
		// 		"time" 		: 	"<unixEpochTime>"
		// 	}
		// }
		string playerdata;
		// if isFacebookId, we are loading the data of any player by their facebook id, not just our own.
		if (isFacebookId) {
			playerdata = "{\"time\":\"" + currentTime + "\",\"facebookId\":\"" + idToLoad + "\"}";
		} else {
			playerdata = "{\"time\":\"" + currentTime + "\",\"playerid\":\"" + idToLoad + "\"}";
		}

		string body = "{\"signature\":\"" + GenerateSignature(idToLoad, currentTime) + "\",\"playerData\":" + playerdata + "}";

		byte[] encodedBody = System.Text.Encoding.ASCII.GetBytes(body);

		var webRequest = new UnityWebRequest( Keys.LAMBDA_INVOC_URL + (!isFacebookId ? getPlayerDataEP : getPlayerDataFacebookEP), "POST" );
		var customUploadHandlerRaw = new UploadHandlerRaw( encodedBody );
		customUploadHandlerRaw.contentType = "application/json";
		webRequest.downloadHandler = new DownloadHandlerBuffer();
		webRequest.uploadHandler = customUploadHandlerRaw;
		webRequest.timeout = 10; // just 10 seconds. previously 30.

		if (isFacebookId) LogIt.Log(Time.frameCount+" Waiting on FB request for id "+idToLoad);
		yield return webRequest.Send();
		if (isFacebookId) LogIt.Log(Time.frameCount+" Request for id "+idToLoad+" is done.");

		if (	String.IsNullOrEmpty(webRequest.error) && String.IsNullOrEmpty(webRequest.downloadHandler.text) ) {
			LogIt.Error(this, "request has no error or text");
		}

		if (!string.IsNullOrEmpty(webRequest.error)) {
			LogIt.Warn("AWS: WWW error in LoadPlayerByPlayerIdCoroutine. "+webRequest.error);
			webRequest.Dispose();
			//load failed
			//it seems to be happening intermittently,
			//so retry once if it fails to load!
			if (retry) {
				LoadPlayerById(callback, idToLoad, isFacebookId, false);
			} else {
				callback(false, false, false, null);
			}
			yield break;
		}
		if (webRequest.downloadedBytes <= 0) {
			LogIt.Error(this, "Received response with bytesDownloaded "+webRequest.downloadedBytes);
		}

		#region processing response
		//load succeeded, check response for the data we need
		Hashtable response = MiniJSON.jsonDecode(webRequest.downloadHandler.text) as Hashtable;

		LannodexPlayerData loadedPlayerData = null;

		if (response != null && response.ContainsKey("playerData")) {
			//load has succeeded, and there is data we need!
			PlayerDataContainer responseContainer = SerializationHelpers.DeserializeFromContent<PlayerDataContainer, JsonNetSerializer>(MiniJSON.jsonEncode(response["playerData"]));

			if (responseContainer != null) {
				loadedPlayerData = responseContainer.playerdata;
				// Backwards Compatibility: Make sure all fields are something.
				LannodexSaveService.Validate(loadedPlayerData);
			} else {
				LogIt.Warn("AWS: Cannot parse...\n"+response["playerData"]);
			}
		}
		else if (response != null && response.ContainsKey("errorMessage")) {
			LogIt.Log(Time.frameCount+" Got error message: "+response["errorMessage"].ToString() + " for ID: "+idToLoad);
			// Case: 404 meaning this ID has never been saved.
			if (response["errorMessage"].ToString().Contains("404")) {
				LogIt.Warn("AWS: No player record found for ID: "+idToLoad + ".\nThe record is likely on another environment, or has been deleted.");
			}
			webRequest.Dispose();
			if (retry) {
				LoadPlayerById(callback, idToLoad, isFacebookId, false);
			} else {
				callback(false, true, false, null);
			}
			yield break;
		}
		else {
			LogIt.Error(this, "LannodexSynamoDB receieved an empty response!");
			webRequest.Dispose();
			if (retry) {
				LoadPlayerById(callback, idToLoad, isFacebookId, false);
			} else {
				callback(false, true, false, null);
			}
			yield break;
		}

		// If we DID load (or parse) data successfully
		if (loadedPlayerData != null) {
			if (!VerifySignature(response["time"].ToString(), idToLoad, response["signature"].ToString())) {
				LogIt.Warn("Invalid signature, will not load player data.");
				webRequest.Dispose();
				if (retry) {
					LoadPlayerById(callback, idToLoad, isFacebookId, false);
				} else {
					callback(false, false, true, null);
				}
			} else {
				#region Ensure FacebookId Is The Same
				//when thinking we received a player data back via Facebook Id, verify there actually was some fb id in there
				if (string.IsNullOrEmpty(loadedPlayerData.facebookId)) {
					if (isFacebookId) {
						LogIt.Error(this, "How did we download playerData via Facebook id, but have no Facebook Id in the playerData? Downloaded playerId "+loadedPlayerData + " for fbId "+idToLoad);
						loadedPlayerData.facebookId = idToLoad;
					}
				}
				//check if the playerData downloaded has a fb id, and we are logged in while doing this,
				//so we should verify that the fb id we are logged in with is the same as the playerData that
				//we downloaded. That means we've maybe logged out and logged in, or maybe logged in different accounts
				//while a download was happening.
				// Note: it's okay if we download different playerData not belonging to us. In that case we aren't logged in,
				// or we are logged in with a different fb id.
				if (!string.IsNullOrEmpty(loadedPlayerData.facebookId) && FbService.instance.IsLoggedIn && FbService.instance.UserID != loadedPlayerData.facebookId) {
					LogIt.Log(this, "Download playerData with a different Facebook id than is current. Okay if we are looking up other player's data.");
				}
				if (isFacebookId && !string.IsNullOrEmpty(loadedPlayerData.facebookId) && loadedPlayerData.facebookId != idToLoad) {
					LogIt.Error(this, "Seem to have received a different playerData than the one we requested.");
				}
				#endregion
				// cache data
				playerDataCache[idToLoad] = loadedPlayerData;
				playerDataCacheTimes[idToLoad] = (int)Time.time;
				LogIt.Log("Successfully loaded player data.");
				// Load Succeeded, Load Data Exists, and has no error
				callback(true, false, false, loadedPlayerData);
				webRequest.Dispose();
				yield break;
			}
		} else {
			LogIt.Warn("AWS: Cannot parse JSON for ID "+idToLoad + "\n"+webRequest.downloadHandler.text);
			webRequest.Dispose();
			if (retry) {
				LoadPlayerById(callback, idToLoad, isFacebookId, false);
			} else {
				// Load Success, Load Data Did not exist, Has Error (failed to parse response)
				callback(false, false, true, null);
			}
			yield break;
		}
		#endregion

		LogIt.Log(Time.frameCount+" reached end of coroutine.");
	}


	#endregion
	#endregion

	#region gifts

	public void GetGiftsForPlayer(string playerId, Action<bool, PlayerGift[]> callback, bool debug = false){
		if (debug) {
			callback(true, new PlayerGift[1]{new PlayerGift(){amount=10, type=PlayerGiftType.COINS, description="debug data",code="debug"}});
		} else {
			StartCoroutine(GetGiftsForPlayerCoroutine(playerId, callback));
		}
	}

	//Json Body Format: 
	// {
	// 	"signature" : 			"<generated signature with playerId, time>",
	// 	"playerid" : 			"<playerId>",
	// 	"game" : 				"<gamecode>",
	// 	"time" : 				"<unixEpochTime>"
	// }
	//Json returned: 
	// {
	//     "gifts": [
	//         {
	//             "analyticsCode": "debug",
	//             "description": "debug data",
	//             "gift": {
	//                 "quantity": "10",
	//                 "unit": "coins"
	//             }
	//         }
	//     ],
	// }
	IEnumerator GetGiftsForPlayerCoroutine(string playerId, Action<bool, PlayerGift[]> callback) {

		string body = "{\"signature\":\"" + GenerateSignature(playerId, curTimeStr) + "\",\"playerid\":\""+playerId+"\",\"game\":\""+gamecode + "\"" +
			",\"time\":"+curTimeStr+"}";

		byte[] encodedBody = System.Text.Encoding.ASCII.GetBytes(body);


		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Content-Type", "application/json");

		WWW request = new WWW(Keys.LAMBDA_INVOC_URL + getPlayerGiftsEP, encodedBody, headers);

		yield return request;

		Hashtable response = MiniJSON.jsonDecode(request.text) as Hashtable;
		bool receivedGift = false;
		if (response != null && response.ContainsKey("gifts"))
		{
			//load has succeeded, and there is data we need!
			ArrayList giftArray = response["gifts"] as ArrayList;
			if(giftArray != null && giftArray.Count == 0) {
				callback(false, null);
				yield break;
			}
			if(giftArray != null) {
				
				PlayerGift[] loadedGifts = new PlayerGift[giftArray.Count];

				#region Calculate Sent Gift
				int totalGift = 0;
				for (int i = 0; i < giftArray.Count; i++) {

					receivedGift = true;
					
					loadedGifts[i] = new PlayerGift();
					Hashtable singleGift = giftArray[i] as Hashtable;
					if ( singleGift != null ) {
						if (singleGift.ContainsKey("description")) {
							loadedGifts[i].description = singleGift["description"].ToString();
						}
						
						if (singleGift.ContainsKey("analyticsCode")) {
							loadedGifts[i].code = singleGift["analyticsCode"].ToString();
						}
						if (singleGift != null) {
							Hashtable actualGiftHashtable = singleGift["gift"] as Hashtable;
							if (actualGiftHashtable != null) {
								loadedGifts[i].type = (PlayerGiftType)Enum.Parse(typeof(PlayerGiftType), actualGiftHashtable["unit"].ToString().ToUpper());
								loadedGifts[i].amount = Convert.ToInt32(actualGiftHashtable["quantity"]);
							}
						}
					}
					totalGift += loadedGifts[i].amount;
				}

				string playerIdForSignatureValidation;

				if (FB.IsLoggedIn)	playerIdForSignatureValidation = AccessToken.CurrentAccessToken.UserId;
				else				playerIdForSignatureValidation = playerId;

				if (!VerifySignature2(response["time"].ToString(), playerIdForSignatureValidation, response["signature2"].ToString(), totalGift)) {
					LogIt.Warn("Invalid signature, will not process gifts.");
					callback(false, null);
				} else {
					callback(receivedGift, loadedGifts);
				}
				#endregion
			}
		} else {
			callback(false, null);
		}
		request.Dispose();
	}
	#endregion


	#region give gifts
	public void GiveGiftsToPlayer(string playerId, PlayerGift gift, Action<bool> callback) {
		StartCoroutine(GiveGiftsToPlayerCoroutine(playerId, gift, callback));
	}

	//Json Body Format: 
	// {
	// 	"signature" : "<generated signature. use playerId, time>",
	// 	"playerid" : "<playerId>",
	// 	"units" : "<gift type>",
	// 	"quantity" : "<amount>",
	// 	"game" : "<gamecode>",
	// 	"time" : "<unixEpochTime>"
	// }
	IEnumerator GiveGiftsToPlayerCoroutine(string playerId, PlayerGift gift, Action<bool> callback) {
		string body = "{\"signature\":\""+GenerateSignature2(playerId, curTimeStr, gift.type.ToString().ToLower(), gift.amount.ToString())+"\",\"playerid\":\""+playerId+
			"\",\"units\":\""+gift.type.ToString().ToLower()+"\",\"quantity\":"+gift.amount+",\"game\":\""+gamecode+ "\"" +
				",\"time\":"+curTimeStr+"}";

		byte[] encodedBody = System.Text.Encoding.ASCII.GetBytes(body);

		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Content-Type", "application/json");

		WWW request = new WWW(Keys.LAMBDA_INVOC_URL + givePlayerGiftsEP, encodedBody, headers);

		yield return request;
		LogIt.Log(request.text);
		request.Dispose();
	}
	#endregion

	#region Leaderboard Functions
	#region GetChallengeTopNPlayers


	public void GetChallengeTopNPlayers(string challengeId, Action<bool, List<LeaderboardData>> callback) {
		if (string.IsNullOrEmpty(challengeId)) {
			LogIt.Error("LannodexDynamoDB", "null or empty challengeId");
			if (callback != null) {
				callback(false, null);
			}
			return;
		}

		StartCoroutine(GetChallengeTopNPlayersCoroutine(challengeId, callback));
	}
	// Json Body Format:
	// {
	//     "signature": "<generated signature of challengeId, time>",
	//     "playerData": {
	//         "challengeid": "<challengeId>"
	//         "time": "<unixEpochTime>"
	//     }
	// }
	IEnumerator GetChallengeTopNPlayersCoroutine(string challengeId, Action<bool, List<LeaderboardData>> callback) {
		string currentTime = curTimeStr;

		string playerdata = "{\"time\":\"" + currentTime + "\",\"challengeid\":\"" + challengeId + "\"}";

		string body = "{\"signature\":\"" + GenerateSignature(challengeId, currentTime) + "\",\"playerData\":" + playerdata + "}";

		byte[] encodedBody = System.Text.Encoding.ASCII.GetBytes(body);

		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Content-Type", "application/json");

		WWW request = new WWW(Keys.LAMBDA_INVOC_URL + getChallengeTopNPlayersEP, encodedBody, headers);

		yield return request;

		if (String.IsNullOrEmpty(request.error) && String.IsNullOrEmpty(request.text)) {
			LogIt.Error(this, "request has no error or text");
		}

		if (!string.IsNullOrEmpty(request.error)) {
			LogIt.Warn("AWS: WWW error in GetChallengeTopNPlayersCoroutine. " + request.error);
			request.Dispose();
			//load failed
			callback(false, null);
			yield break;
		}
		if (request.bytesDownloaded <= 0) {
			LogIt.Error(this, "Received response with bytesDownloaded " + request.bytesDownloaded);
		}

		LogIt.Log("Received response with text: " + request.text);

		Hashtable response = MiniJSON.jsonDecode(request.text) as Hashtable;

		if (response != null && response.ContainsKey("players")) {
			ArrayList topNPlayersArray = response["players"] as ArrayList;
			if (topNPlayersArray != null) {
				List<LeaderboardData> topNPlayers = new List<LeaderboardData>();
				for (int i = 0; i < topNPlayersArray.Count; i++) {
					LeaderboardData requestedLeaderBoardData = new LeaderboardData();
					Hashtable playerData = topNPlayersArray[i] as Hashtable;
					if (playerData != null) {
						requestedLeaderBoardData.playerId = playerData["playerId"].ToString();
						requestedLeaderBoardData.playerRank = Convert.ToInt32(playerData["playerRank"]);
						requestedLeaderBoardData.playerScore = Convert.ToInt32(playerData["playerScore"]);
						requestedLeaderBoardData.playerCrowns = Convert.ToInt32(playerData["crownCount"]);
						requestedLeaderBoardData.playerName = playerData["playerName"].ToString();
						requestedLeaderBoardData.facebookId = playerData["facebookid"].ToString();
					}
					topNPlayers.Add(requestedLeaderBoardData);
				}

				callback(true, topNPlayers);
			} else {
				LogIt.Warn("AWS: Cannot parse...\n" + response["playerData"]);
				callback(false, null);
			}
		}
		else {
			LogIt.Warn("AWS: No 'player' object found in response");
			callback(false, null);
		}

		LogIt.Log(Time.frameCount + " reached end of coroutine.");
	}


	#endregion

	#region GetChallengeRankForPlayer

	public void GetChallengeRankForPlayer(string challengeId, string playerId, Action<bool, LeaderboardData> callback) {
		if (string.IsNullOrEmpty(challengeId) || string.IsNullOrEmpty(playerId)) {
			LogIt.Error("LannodexDynamoDB", "null or empty challengeId or playerId");
			if (callback != null) {
				callback(false, null);
			}
			return;
		}

		StartCoroutine(GetChallengeRankForPlayerCoroutine(challengeId, playerId, callback));
	}
	// Json Body Format:
	// {
	//     "signature": "<generated signature of playerId, time>",
	//     "playerData": {
	// 		   "challengeid": "<challengeId>"
	//         "playerid": "<playerId>",
	//         "time": "<unixEpochTime>"
	//     }
	// }
	IEnumerator GetChallengeRankForPlayerCoroutine(string challengeId, string playerId, Action<bool, LeaderboardData> callback) {
		string currentTime = curTimeStr;

		string playerdata = "{\"time\":\"" + currentTime + "\",\"challengeid\":\"" + challengeId + "\"" + ",\"playerid\":\"" + playerId + "\"}";

		string body = "{\"signature\":\"" + GenerateSignature(playerId, currentTime) + "\",\"playerData\":" + playerdata + "}";

		byte[] encodedBody = System.Text.Encoding.ASCII.GetBytes(body);

		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Content-Type", "application/json");

		WWW request = new WWW(Keys.LAMBDA_INVOC_URL + getChallengeRankForPlayerEP, encodedBody, headers);

		yield return request;

		if (String.IsNullOrEmpty(request.error) && String.IsNullOrEmpty(request.text)) {
			LogIt.Error(this, "request has no error or text");
		}

		if (!string.IsNullOrEmpty(request.error)) {
			LogIt.Warn("AWS: WWW error in GetChallengeRankForPlayerCoroutine. " + request.error);
			request.Dispose();
			//load failed
			callback(false, null);
			yield break;
		}
		if (request.bytesDownloaded <= 0) {
			LogIt.Error(this, "Received response with bytesDownloaded " + request.bytesDownloaded);
		}

		LogIt.Log("Received response with text: " + request.text);

		Hashtable response = MiniJSON.jsonDecode(request.text) as Hashtable;

		if (response != null && response.ContainsKey("playerRank") && response.ContainsKey("playerScore")) {
			LeaderboardData requestedLeaderBoardData = new LeaderboardData();


			if (response.ContainsKey("playerName")) {
				requestedLeaderBoardData.playerName = response["playerName"].ToString();
			}
			requestedLeaderBoardData.playerRank = Convert.ToInt32(response["playerRank"]);
			requestedLeaderBoardData.playerScore = Convert.ToInt32(response["playerScore"]);
			requestedLeaderBoardData.playerCrowns = Convert.ToInt32(response["totalCrowns"]);
			callback(true, requestedLeaderBoardData);
		} else {
			LogIt.Warn("AWS: No 'player' object found in response");
			callback(false, null);
		}

		LogIt.Log(Time.frameCount + " reached end of coroutine.");
	}

	#endregion

	#region SetChallengeScoreForPlayer

	public void SetChallengeScoreForPlayer(string challengeId, string playerId, string playerName, string facebookId, int score, Action<bool> callback) {
		LogIt.Ralrano("Saving score for playerId:" + playerId + " ChallengeId:" + challengeId + " Score:" + score);
		if (string.IsNullOrEmpty(challengeId) || string.IsNullOrEmpty(playerId)) {
			LogIt.Error("LannodexDynamoDB", "null or empty challengeId or playerId");
			if (callback != null) {
				callback(false);
			}
			return;
		}

		StartCoroutine(SetChallengeScoreForPlayerCoroutine(challengeId, playerId, playerName, facebookId, score, callback));
	}
	// Json Body Format:
	// {
	//     "signature": "<generated signature of playerId, time>",
	//     "playerData": {
	// 		   "challengeid": "<challengeId>"
	//         "playerid": "<playerId>",
	//         "facebookid": "<facebookId>",
	//         "playerName": "<playerName>",
	//         "time": "<unixEpochTime>",
	//         "score": "<score>"
	//     }
	// }
	IEnumerator SetChallengeScoreForPlayerCoroutine(string challengeId, string playerId, string playerName, string facebookId, int score, Action<bool> callback) {
		string currentTime = curTimeStr;

		string playerdata = "{\"time\":\"" + currentTime + "\",\"challengeid\":\"" + challengeId + "\"" +
			",\"playerid\":\"" + playerId + "\"" + ",\"facebookid\":\"" + facebookId+ "\"" + ",\"playerName\":\"" + playerName + "\""+ ",\"score\":\"" + score + "\"}";

		string body = "{\"signature\":\"" + GenerateSignature(playerId, currentTime) + "\",\"playerData\":" + playerdata + "}";

		byte[] encodedBody = System.Text.Encoding.ASCII.GetBytes(body);

		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add("Content-Type", "application/json");

		WWW request = new WWW(Keys.LAMBDA_INVOC_URL + setChallengeScoreForPlayerEP, encodedBody, headers);

		yield return request;

		if (String.IsNullOrEmpty(request.error) && String.IsNullOrEmpty(request.text)) {
			LogIt.Error(this, "request has no error or text");
		}

		if (!string.IsNullOrEmpty(request.error)) {
			LogIt.Warn("AWS: WWW error in SetChallengeScoreForPlayerCoroutine. " + request.error);
			request.Dispose();
			//load failed
			callback(false);
			yield break;
		}
		if (request.bytesDownloaded <= 0) {
			LogIt.Error(this, "Received response with bytesDownloaded " + request.bytesDownloaded);
		}

		LogIt.Log("Received response with text: " + request.text);

		Hashtable response = MiniJSON.jsonDecode(request.text) as Hashtable;

		// There is probably no good information to catch here. We don't know status codes for any failure, but successes are supposed to result in 200.
		if (response != null && response.ContainsKey("result")) {
			callback(true);
		} else {
			LogIt.Warn("AWS: No 'player' object found in response");
			callback(false);
		}

		LogIt.Log(Time.frameCount + " reached end of coroutine.");
	}
	#endregion
	#endregion

	#region Shared Helper Functions


	bool VerifySignature(string time, string playerId, string receivedSignature) {
		if (time.Length < 5) {
			return false;
		}
		string generatedSignature = GenerateSignature(playerId, time);
		return generatedSignature == receivedSignature;
	}

	bool VerifySignature2(string time, string playerId, string receivedSignature, int totalGift) {
		
		if (time.Length < 5) {
			return false;
		}
		string generatedSignature = GenerateSignature(playerId + totalGift.ToString(), time);
		return generatedSignature == receivedSignature;
	}

	string GenerateSignature(string playerid, string time) {
		byte[] bytes = Encoding.UTF8.GetBytes(playerid + Keys.LAMBDA_SEC_SIG + time);
		byte[] hash = MD5.Create().ComputeHash(bytes);
		return BitConverter.ToString(hash).Replace("-","").ToLower();
	}

	string GenerateSignature2(string playerid, string time, string units, string quantity) {
		byte[] bytes = Encoding.UTF8.GetBytes(Keys.LAMBDA_SEC_SIG + time + units + quantity + playerid);
		byte[] hash = MD5.Create().ComputeHash(bytes);
		return BitConverter.ToString(hash).Replace("-","").ToLower();
	}

	public static string Reverse( string s )
 	{
 	     char[] charArray = s.ToCharArray();
 	     Array.Reverse( charArray );
 	     return new string( charArray ) ;
 	}
	#endregion
}

public class PlayerGift
{
	public string description;
	public string code;
	public PlayerGiftType type;
	public int amount;
}
public class LeaderboardData {
	public string playerId;
	public string facebookId;
	public string playerName;
	public int playerRank;
	public int playerScore;
	public int playerCrowns;

	public override string ToString() {
		StringBuilder sb = new StringBuilder();
		sb.Append("playerId:").Append(playerId);
		sb.Append("facebookId:").Append(facebookId);
		sb.Append("playerName:").Append(playerName);
		sb.Append("playerRank:").Append(playerRank);
		sb.Append("playerScore:").Append(playerScore);
		sb.Append("playerCrowns:").Append(playerCrowns);
		return sb.ToString();
	}
}
