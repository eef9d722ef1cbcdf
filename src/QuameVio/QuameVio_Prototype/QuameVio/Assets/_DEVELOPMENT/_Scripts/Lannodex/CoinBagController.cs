using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using SwrveUnity.Helpers;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace QuameVio.Lannodex
{
    public class CoinBagController : MonoBehaviour
    {
        [Serializable]
        public struct SavedBag
        {
            public string npcId;
            public int coinCount;
        }

        [SerializeField]
        [Obsolete("Can we get this from the CollectionHudManager?")]
        private Transform m_coinHudLocation;
        [SerializeField]
        private Transform m_coinBagCoinParent;
        [SerializeField]
        private MivilinInventory m_inventory;
        [SerializeField]
        private CollectionHudManager m_hudManager;
        [SerializeField]
        private MivilinDatabase m_mivilinDatabase;

        [SerializeField]
        private GameObject m_bagCoinPrefab;
        [SerializeField]
        private GameObject m_bagPrefab;

        [SerializeField]
        [FormerlySerializedAs("m_lannodexPlacematGrid")]
        private PlacematViewModel m_placematViewModel;
        [SerializeField]
        private AudioClip m_coinTapSFX;
        [SerializeField]
        private AudioClip m_coinBagTapSFX;

        /// <summary>
        /// When was the most recent time that coins were spawned, for single coins (not in bags)
        /// </summary>
        private const string SingleCoinsLastSpawnedKey = "SingleCoinsLastSpawned";

        private bool _mOpenAllBagsCollectionRoutineIsRunning = false;
        /// <summary>
        /// Store the number of coins to be awarded to the next bag that gets spawned.
        /// </summary>
        private const string BagKey = "MIVILIN_COINMINE_BAG";
        /// <summary>
        /// The number of coins in each spawned bag, keyed by the bag's hash.
        /// </summary>
        private Dictionary<int, int> CoinCountByBagId;
        /// <summary>
        /// Coins left after the last bag, added to the next award and capped at MAX_COINS_PER_BAG.
        /// </summary>
        private const string ExtraBagCoinsKey = "ExtraBagCoins";

        /// <summary>
        /// Live bag views. Entries are removed as bags open and may refer to destroyed objects.
        /// </summary>
        private List<CoinBag> _mCoinBags;

        private LannodexSaveService SaveService
        {
            get { return LannodexSaveService.Instance; }
        }

        private void Awake()
        {
            _mCoinBags = new List<CoinBag>();
            CoinCountByBagId = new Dictionary<int, int>();
        }


        public DateTime? GetNextBagSpawn()
        {
            if (!SecurePlayerPrefs.HasKey(BagKey))
            {
                // no bag queued up
                return null;
            }

            // The -1 default makes an unreadable value fall into the <= 0 branch.
            var bagCoinCount = SecurePlayerPrefs.GetInt(BagKey, -1);
            if (bagCoinCount <= 0)
            {
                LogIt.Error(this, "Negative or zero coinsInNextBag");
                return null;
            }

            var bonusCoins = SecurePlayerPrefs.GetInt(ExtraBagCoinsKey, 0);
            // Carried extra coins already count toward the queued bag. Example: queued 12, extra
            // 4, interval 30 min gives 8 × 30 min = 4 h.
            var coinsNeededForNextBag = bagCoinCount - bonusCoins;
            if (coinsNeededForNextBag <= 0)
            {
                // the current bonus coins will satisfy the awards for next bag. This is odd, because it should the bag should exist by now.
                // don't show a countdown
                return null;
            }

            var timeBetweenCoins = GetTimeBetweenIndividualCoinSpawns();
            if (!timeBetweenCoins.HasValue)
            {
                return null;
            }

            var totalTimeTillNextBagSpawn = new TimeSpan(coinsNeededForNextBag * timeBetweenCoins.Value.Ticks);
            try
            {
                // DateTime addition throws ArgumentOutOfRangeException when the result passes
                // DateTime.MaxValue.
                return DateTime.UtcNow + totalTimeTillNextBagSpawn;
            }
            catch (Exception e)
            {
                LogIt.Error(this, "Attempting DateTime addition and got " + e + ": " + e.Message);
                try
                {
                    return DateTime.UtcNow + totalTimeTillNextBagSpawn;
                }
                catch (Exception)
                {
                    LogIt.Error(this, "Attempting DateTime addition and got inner " + e + ": " + e.Message);
                }
            }

            // no countdown
            return null;
        }

        /// <summary>
        /// Upper bound for any bag: MAX_COINS_PER_BAG intervals. Example: 20 coins at 30 min gives
        /// 10 h. Returns null when the constant is missing or ≤ 0, or no npc gives coins.
        /// </summary>
        public TimeSpan? GetCurrentMaxTimeToNextBag()
        {
            var timeBetweenCoins = GetTimeBetweenIndividualCoinSpawns();
            if(!timeBetweenCoins.HasValue)
            {
                return null;
            }

            int maxPOssibleNeededCoins;
            if (GameConstants.TryGetInt("MAX_COINS_PER_BAG", out maxPOssibleNeededCoins))
            {
                if (maxPOssibleNeededCoins <= 0)
                {
                    LogIt.Error(this, "unexpected maxPOssibleNeededCoins " + maxPOssibleNeededCoins);
                    return null;
                }
                return new TimeSpan(maxPOssibleNeededCoins * timeBetweenCoins.Value.Ticks);
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// This is called when the game scene loads to determine how many coins should come out during this session 
        /// (since the last time coins were spawned) and it points to the code that actually does the spawning
        /// </summary>
        public void SpawnCoinBags()
        {
            // add new bags into the data
            SpawnNewBagsInData();

            // update the representative objects
            InstantiateVisibleTappableBags();
        }

        /// <summary>
        /// Receives the tap of a bag, then opens all bags and sends their coins flying to the coin counter
        /// </summary>
        /// <param name="startBag"></param>
        private void OpenAllBags(CoinBag startBag)
        {
            // Capture a possible tap of bag
            StartCoroutine(OpenAllBagsCollectionRoutine(startBag));
        }

        /// <summary>
        /// Only one run at a time; taps that arrive while it runs are ignored until the flag clears
        /// at the end.
        /// </summary>
        private IEnumerator OpenAllBagsCollectionRoutine(CoinBag startBag)
        {
            // don't run multiple collection routines
            if (_mOpenAllBagsCollectionRoutineIsRunning)
            {
                yield break;
            }
            _mOpenAllBagsCollectionRoutineIsRunning = true;

            // coin bags have been tapped
            if (m_coinBagTapSFX) AudioManager.instance.PlaySoundEffect(m_coinBagTapSFX);

            // Coins must spawn before RemoveBagFromData, because that sets bag.coinCount to 0 and
            // SpawnBagCoins reads it.
            SpawnBagCoins(startBag);

            // Removing the tapped bag from _mCoinBags here keeps the loop below from opening it a
            // second time.
            RemoveBagFromData(startBag);

            var maxTime = 1.5f;
            var minTime = 0.8f;
            yield return new WaitForSeconds(Random.Range(minTime, maxTime));
            // we want the openings to speed up::
            maxTime = maxTime * .8f;
            minTime = minTime * .8f;

            // Iterates backwards because RemoveBagFromData removes the current entry from
            // _mCoinBags. Each wait is 0.8 of the one before: 0.8–1.5 s, then 0.64–1.2 s, then
            // 0.512–0.96 s.
            for (var i = _mCoinBags.Count - 1; i >= 0; i--)
            {
                // Unity's == treats destroyed objects as null, so bags destroyed elsewhere are
                // skipped.
                if (_mCoinBags[i] == null || _mCoinBags[i].gameObject == null)
                {
                    continue;
                }

                // coin bags have been tapped
                if (m_coinBagTapSFX) AudioManager.instance.PlaySoundEffect(m_coinBagTapSFX);

                SpawnBagCoins(_mCoinBags[i]);

                _mCoinBags[i].AnimateBagAway();
                RemoveBagFromData(_mCoinBags[i]);

                yield return new WaitForSeconds(Random.Range(minTime, maxTime));
                // we want the openings to speed up::
                maxTime = maxTime * .8f;
                minTime = minTime * .8f;
            }

            _mOpenAllBagsCollectionRoutineIsRunning = false;
        }

        /// <summary>
        /// Drops the bag from the live list and zeroes its count. It then clears HasCoinBag and
        /// CoinsInBag on the matching npc record and saves. The early returns leave the bag and its
        /// data untouched.
        /// </summary>
        private void RemoveBagFromData(CoinBag bag)
        {
            if (bag == null || string.IsNullOrEmpty(bag.NpcId))
            {
                LogIt.Error(this, "npcId must be provided");
                return;
            }

            if (SaveService == null || SaveService.playerData == null || SaveService.playerData.placematPositions.npcs == null)
            {
                LogIt.Error(this, "Unable to get npcs in PlayerData");
                return;
            }
            
            // The destroy is delayed 60 s, so the object stays valid and non-null for that time
            // after opening.
            Destroy(bag.gameObject, 60);
            if (!_mCoinBags.Remove(bag))
            {
                LogIt.Error(this, "Unable to find CoinBag in _mCoinBags");
                Debug.LogError("this one", bag);
            }
            // Zeroed so any later SpawnBagCoins on this bag logs and spawns no coins.
            bag.coinCount = 0;

            var npcId = bag.NpcId;
            // find the data for this npcId
            for (var i = 0; i < SaveService.playerData.placematPositions.npcs.Length; i++)
            {
                if (npcId != SaveService.playerData.placematPositions.npcs[i].npcId)
                {
                    // not the collection we're looking for
                    continue;
                }

                // Only logged; the fields are cleared anyway.
                if (!SaveService.playerData.placematPositions.npcs[i].HasCoinBag)
                {
                    LogIt.Error(this, "Trying to clear bag data but there was no bag to clear.");
                }

                // remove data on the player about this coin bag
                SaveService.playerData.placematPositions.npcs[i].HasCoinBag = false;
                SaveService.playerData.placematPositions.npcs[i].CoinsInBag = 0;

                // save this
                SaveService.Save(false);
                // Only the first record with this npcId is cleared.
                return;
            }

            // no match?
            LogIt.Error(this, "Unable to find npcId " + npcId);
        }



        /// <summary>
        /// Spawns a bag on the npc adds a coinbag via Actions
        /// tap -> this (bag) -> placematviewmodel -> view 
        /// </summary>
        private void SpawnBag(IPlacematNpcViewModel npcViewModel, int coinsInBag = 10)
        {
            // Nothing is created here; the view model calls this back with the bag it spawned.
            // coinsInBag is captured, so the count is fixed when SpawnBag is called.
            System.Action<CoinBag> onBagSpawned = (CoinBag freshBag) =>
            {
                if (freshBag == null)
                {
                    LogIt.Error(this, "null freshBag");
                    return;
                }

                // Keyed by this CoinBag's GetHashCode. SpawnBagCoins stamps the same hash on every
                // coin so CoinReachedHud can find the count, so both places must keep using the
                // same key.
                CoinCountByBagId[freshBag.GetHashCode()] = coinsInBag;
                freshBag.Init(OpenAllBags, npcViewModel.UniqueNpcId, coinsInBag);
                _mCoinBags.Add(freshBag);
            };

            npcViewModel.RequestSpawnCoinBagAsync = onBagSpawned;
        }

        /// <summary>
        /// Spawns the individual coins that "pop" out of the bags (before flying to HUD)
        /// </summary>
        /// <param name="sourceBag"></param>
        private void SpawnBagCoins(CoinBag sourceBag)
        {
            if (sourceBag == null || sourceBag.transform == null)
            {
                LogIt.Error(this, "null sourceBag");
                return;
            }

            var location = sourceBag.transform.position;
            var coinCount = sourceBag.coinCount;
            if (coinCount <= 0)
            {
                LogIt.Error(this, "coinCount was " + coinCount);
                return;
            }

            // Every coin carries the bag's key so whichever arrives first can award the bag.
            var bagId = sourceBag.GetHashCode();

            for (int i = 0; i < coinCount; i++)
            {
                SpawnBagCoin(location, bagId);
            }
        }

        /// <summary>
        /// Spawn a single bag coin
        /// </summary>
        /// <param name="location"></param>
        private void SpawnBagCoin(Vector3 location, int bagId)
        {
            // Pooled instance; CoinReachedHud returns it with PoolManager.PoolObject. One without
            // a CoinBagCoin is destroyed instead.
            var newCoinObject = PoolManager.GetInstance(m_bagCoinPrefab);
            var newCoin = newCoinObject.GetComponent<CoinBagCoin>();
            if (newCoin == null)
            {
                Debug.LogError("coin is null");
                Destroy(newCoinObject);
                return;
            }

            newCoinObject.transform.SetParent(m_coinBagCoinParent);

            newCoinObject.transform.position = location;
            // SetParent keeps the world transform by default, so local scale is set explicitly
            // after reparenting.
            newCoinObject.transform.localScale = new Vector3(1, 1, 1);
            // coins fly to the canvas so it needs to be enabled
            var canvas = newCoinObject.GetComponentInChildren<Canvas>();
            if (canvas != null)
            {
                // put in front of other coins and lannodex
                canvas.overrideSorting = true;
            }

            newCoin.InitAndFlyToHud(bagId, m_coinHudLocation, CoinReachedHud);
        }

        /// <summary>
        /// A single coin has reached the hud.
        /// </summary>
        /// <param name="coin"></param>
        private void CoinReachedHud(CoinBagCoin coin)
        {
            if (coin == null)
            {
                LogIt.Error(this, "null coin");
                return;
            }

            var bagId = coin.BagId;
            if (bagId == 0)
            {
                LogIt.Error(this, "Unlikely that bag hash is zero.");
            }

            int coinCount;
            // Only the first coin of a bag to reach the HUD finds this entry. It awards the whole
            // bag's count, and the entry is then removed, so the other coins only play the
            // animation and sound. Example: a 12-coin bag flies 12 coins; the first adds 12 and
            // the other 11 add nothing.
            if (CoinCountByBagId.TryGetValue(bagId, out coinCount))
            {
                if (m_inventory == null)
                {
                    LogIt.Error(this, "Cannot add coins. null m_inventory");
                }
                else
                {
                    // add all coins at once
                    MivilinInventory.AddCoins(coinCount, CoinEffector.COLLECTIONTAP_BURST);

                    if (SaveService == null)
                    {
                        LogIt.Error(this, "null SaveService");
                    }
                    else
                    {
                        SaveService.Save(true);
                    }
                }

                // The entry is removed even when m_inventory is null, so that bag's coins are
                // never awarded later.
                CoinCountByBagId.Remove(bagId);
            }

            // The coin is pooled whether or not it awarded coins.
            PoolManager.PoolObject(coin);

            m_hudManager.PlayCoinCollectAnim();

            if (m_coinTapSFX) AudioManager.instance.PlaySoundEffect(m_coinTapSFX, 0.8f);
        }

        /// <summary>
        /// Equaly split up the coins that are to be given today among the bags that are not coming from the IAP wheel.
        /// </summary>
        /// <param name="coinsToAward"></param>
        /// <param name="npcData"></param>
        /// <returns></returns>
        private List<int> GetCoinsPerBag(int coinsToAward, NpcPlacematData[] npcData)
        {
            // modify the coinsToAward using the playerPrefs
            coinsToAward = coinsToAward + SecurePlayerPrefs.GetInt(ExtraBagCoinsKey, 0);

            // get the actual min and max
            int maxBags = -1;
            // Draws random bag sizes in [MIN, MAX] and makes only the bags that are fully funded.
            // Example: award 30 plus 5 carried gives 35. MAX_BAGS 3 with 1 existing allows 2. The
            // queued 12 leaves 23, and a draw of 10 leaves 13. A new size is queued, and 13 ≤ max
            // 20 is carried.
            if (!GameConstants.TryGetInt("MAX_BAGS_AT_A_TIME", out maxBags) || maxBags <= 0)
            {
                LogIt.Error(this, "Unable to determine maximum number of coin bags allowed.");
                return null;
            }

            if (npcData == null)
            {
                LogIt.Error(this, "null npcData. Unable to calculate number of bags to spawn.");
                return null;
            }

            // find out how many bags, if any, are already spawned
            var existingBags = CountExistingBags(npcData);    // note // Will be zero always on the first generation of bags

            // we're allowed to spawn this many
            var tentativeNewBags = maxBags - existingBags;
            // Zero new bags is allowed: the loop does not run and all coins go to the carry below.
            if (tentativeNewBags < 0)
            {
                LogIt.Error(this, "Too many bags spawned already.");
                return null;
            }

            // get the min and max values for bags
            int minCoinsPerBag = -1;
            int maxCoinsPerBag = -1;
            if (!GameConstants.TryGetInt("MIN_COINS_PER_BAG", out minCoinsPerBag))
            {
                LogIt.Error(this, "Unable to get minCoinsPerBag");
                return null;
            }
            if (!GameConstants.TryGetInt("MAX_COINS_PER_BAG", out maxCoinsPerBag))
            {
                LogIt.Error(this, "Unable to get maxCoinsPerBag");
                return null;
            }

            // Do some basic range checking
            if (minCoinsPerBag <= 0)
            {
                LogIt.Error(this, "minCoinsPerBag was zero or less");
                minCoinsPerBag = 0;
            }
            if (maxCoinsPerBag <= 0)
            {
                LogIt.Error(this, "maxCoinsPerBag was zero or less");
                maxCoinsPerBag = 0;
            }
            // After clamping, min ≤ max always holds, which Random.Range(min, max + 1) needs.
            if (minCoinsPerBag > maxCoinsPerBag)
            {
                LogIt.Error(this, "minCoinsPerBag was greater than maxCoinsPerBag");
                minCoinsPerBag = maxCoinsPerBag;
            }

            // create the number of new bags we may/should create
            var result = new List<int>();
            var bagIsQueued = SecurePlayerPrefs.HasKey(BagKey);
            for (int i = 0; i < tentativeNewBags; i++)
            {
                // try to create this many coins for the coin bag
                int attemptForNumberOfCoins = Random.Range(minCoinsPerBag, maxCoinsPerBag + 1);

                // The queued size replaces only the first draw. It is deleted once read, so it is
                // used once and a fresh size gets queued below.
                if (bagIsQueued)
                {
                    // unpack the next known number of coins for next bag from the player prefs
                    attemptForNumberOfCoins = SecurePlayerPrefs.GetInt(BagKey, attemptForNumberOfCoins);
                    SecurePlayerPrefs.DeleteKey(BagKey);
                    bagIsQueued = false;
                }

                // if we have that many coins to give away, add them to the collection for this round
                if (attemptForNumberOfCoins <= coinsToAward)
                {
                    result.Add(attemptForNumberOfCoins);
                    coinsToAward = coinsToAward - attemptForNumberOfCoins;
                }
                else
                {
                    // we don't have enough coins to make a full bag
                    // store this as the next bag
                    SecurePlayerPrefs.SetInt(BagKey, attemptForNumberOfCoins);
                    break;
                }
            }


            // we've given away the available coins from this round
            // but the coins to give away might have more coins to give

            // is there a bag queued up?
            bagIsQueued = SecurePlayerPrefs.HasKey(BagKey);
            // This always leaves a queued size, which GetNextBagSpawn relies on for its countdown.
            if (!bagIsQueued)
            {
                // the queued bag did not come out, create one now for the next round
                SecurePlayerPrefs.SetInt(BagKey, Random.Range(minCoinsPerBag, maxCoinsPerBag + 1));
            }

            // The carry is capped at one full bag; coins above MAX_COINS_PER_BAG are dropped.
            // Example: 27 left with max 20 carries 20.
            if (coinsToAward > maxCoinsPerBag)
            {
                // this is the bonus for next one
                coinsToAward = maxCoinsPerBag;
            }
            // it might be zero if we gave it all away
            SecurePlayerPrefs.SetInt(ExtraBagCoinsKey, coinsToAward);

            return result;
        }

        private int CountExistingBags(NpcPlacematData[] npcData)
        {
            if (npcData == null)
            {
                LogIt.Error(this, "CountExistingBags received a null npcData");
                return 0;
            }

            var result = 0;
            for (var i = 0; i < npcData.Length; i++)
            {
                if (npcData[i].HasCoinBag)
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Written with the current culture's format. GetLastTimeCoinsSpawned reads it with
        /// DateTimeOffset.TryParse, which also uses the current culture.
        /// </summary>
        private void SetLastTimeCoinsSpawned(DateTimeOffset now)
        {
            SecurePlayerPrefs.SetString(SingleCoinsLastSpawnedKey, now.ToString());
        }

        /// <summary>
        /// Count the coin spawn times of the current day that have passed since coins were last spawned
        /// </summary>
        private int CalculateCoinsToGive(int coinsPerDay, DateTimeOffset? lastTimeSingleCoinsSpawned, DateTimeOffset now)
        {
            if (coinsPerDay <= 0)
            {
                LogIt.Error(this, "Unexpected coinsPerDay value of " + coinsPerDay);
                return 0;
            }

            // No stored time, or an unreadable one, awards exactly one coin.
            if (lastTimeSingleCoinsSpawned == null)
            {
                return 1;
            }

            var totalTimeBetweenCoins = GetTimeBetweenIndividualCoinSpawns(coinsPerDay);

            // generate a list of all the times in a day that a coin would spawn at
            var timeSlots = new DateTimeOffset[coinsPerDay];
            // Slots start one second after midnight in now's offset. Only slots of the current
            // calendar day count, so slots from earlier days since the last spawn are not counted.
            // Example: 48 per day gives 30 min; last 09:00, now 11:15 counts 09:30:01, 10:00:01,
            // 10:30:01, 11:00:01, so 4.
            var topOfCurrentDay = new DateTimeOffset(now.Year, now.Month, now.Day, 0, 0, 1, now.Offset);
            for (int i = 0; i < timeSlots.Length; i++)
            {
                // 0-23 hours, pad out with 1 second
                var timeBetween = new TimeSpan(i * totalTimeBetweenCoins.Ticks);
                timeSlots[i] = topOfCurrentDay + timeBetween;
            }

            // select all those timeslots that were between last time and now
            var counter = 0;
            for (int i = 0; i < timeSlots.Length; i++)
            {
                if (lastTimeSingleCoinsSpawned.Value < timeSlots[i] && timeSlots[i] <= DateTimeOffset.Now)
                {
                    counter++;
                }
            }
            return counter;
        }



        /// <summary>
        /// How much time needs to pass before a new coin starts
        /// </summary>
        /// <param name="coinsPerDay"></param>
        /// <returns></returns>
        private static TimeSpan GetTimeBetweenIndividualCoinSpawns(int coinsPerDay)
        {
            var totalTimeBetweenCoins = new TimeSpan(hours: 24, minutes: 0, seconds: 0);
            // Integer tick division truncates. Example: 48 coins gives exactly 30 min, and 7 gives
            // about 3 h 25 m 42.857 s. A coinsPerDay of 0 would divide by zero; both callers check
            // it is > 0 first.
            totalTimeBetweenCoins = new TimeSpan(totalTimeBetweenCoins.Ticks / coinsPerDay);
            return totalTimeBetweenCoins;
        }

        /// <summary>
        /// How much time needs to pass before a new coin starts
        /// </summary>
        /// <returns></returns>
        private TimeSpan? GetTimeBetweenIndividualCoinSpawns()
        {
            // grab values so we can use them in the coin spawn evaluation
            PlacematPlayerData placematData = SaveService.playerData.placematPositions;

            // Same formula as SpawnNewBagsInData, so the countdowns match the interval used to
            // award coins.
            var countOfLannodexThatGiveCoins = GetCountOfNpcsThatGiveCoins(placematData.npcs);
            int coinsPerMivilinPerDay = -1;
            if (!GameConstants.TryGetInt("COINS_PER_MIVILIN_PER_DAY", out coinsPerMivilinPerDay))
            {
                LogIt.Error(this, "Unable to get CoinsPerMivilinPerDay");
                return null;
            }

            if (coinsPerMivilinPerDay <= 0)
            {
                LogIt.Error(this, "Unexected coinsPerMivilinPerDay value of " + coinsPerMivilinPerDay);
                return null;
            }

            // this is the number of coins we want to space out over 24 hours
            var coinsPerDay = countOfLannodexThatGiveCoins * coinsPerMivilinPerDay;
            if (coinsPerDay <= 0)
            {
                // Null when no npc gives coins, e.g. only non-MIVILIN npcs are placed.
                return null;
            }

            return GetTimeBetweenIndividualCoinSpawns(coinsPerDay);
        }

        /// <summary>
        /// Retrieve a DateTimeOffset from PlayerPrefs
        /// </summary>
        /// <returns></returns>
        private DateTimeOffset? GetLastTimeCoinsSpawned()
        {
            if (SecurePlayerPrefs.HasKey(SingleCoinsLastSpawnedKey))
            {
                // An empty or unparsable value returns null, which CalculateCoinsToGive treats as
                // a first session worth one coin.
                var lastTimeCoinsSpawnedString = SecurePlayerPrefs.GetString(SingleCoinsLastSpawnedKey, null);
                if (string.IsNullOrEmpty(lastTimeCoinsSpawnedString))
                {
                    LogIt.Error(this, "Unexpected empty string in GetLastTimeSingleCoinsSpawned");
                    return null;
                }

                DateTimeOffset parsed;
                if (DateTimeOffset.TryParse(lastTimeCoinsSpawnedString, out parsed))
                {
                    return parsed;
                }
                else
                {
                    LogIt.Error(this, "Cannot parse DateTimeOffset string " + lastTimeCoinsSpawnedString);
                    return null;
                }
            }
            else
            {
                // playerprefs don't have this key
                return null;
            }
        }

        /// <summary>
        /// Decide and adjust the data which npcs get what coin bags.
        /// 
        /// Calculates the number of bags that should be spawned this session,
        /// how many coins are in each bag, which npcs get bags
        /// </summary>
        private void SpawnNewBagsInData()
        {
            // grab values so we can use them in the coin spawn evaluation
            PlacematPlayerData placematData = SaveService.playerData.placematPositions;
           
            // This only logs. With no npcs, coinsPerDay is 0, so nothing is awarded, but the spawn
            // time below is still stamped.
            if (placematData.npcs == null || placematData.npcs.Length <= 0)
            {
                LogIt.Error(this, "Unable to SpawnExistingBags. Received null placematModel.npcs.");
            }

            var countOfLannodexThatGiveCoins = GetCountOfNpcsThatGiveCoins(placematData.npcs);
            // decide on number of coin bags to spawn / spawn them in sepcific placemat._npcData
            int coinsPerMivilinPerDay = -1;
            if (!GameConstants.TryGetInt("COINS_PER_MIVILIN_PER_DAY", out coinsPerMivilinPerDay))
            {
                LogIt.Error(this, "Unable to get CoinsPerMivilinPerDay");
                return;
            }

            if (coinsPerMivilinPerDay <= 0)
            {
                LogIt.Error(this, "Unexected coinsPerMivilinPerDay value of " + coinsPerMivilinPerDay);
                return;
            }

            // this is the number of coins we want to space out over 24 hours
            var coinsPerDay = countOfLannodexThatGiveCoins * coinsPerMivilinPerDay;

            var lastTimeCoinsSpawned = GetLastTimeCoinsSpawned();
            // One timestamp serves both the slot count and the stored spawn time, so no slot falls
            // between them.
            var now = DateTimeOffset.Now;


            int coinsToAward = CalculateCoinsToGive(coinsPerDay, lastTimeCoinsSpawned, now);



            // On null no bags are added, yet the spawn time below still advances, so this period's
            // coins are not carried.
            var coinBagCoinCounts = GetCoinsPerBag(coinsToAward, placematData.npcs);

            // pick random npcs to display coin bags on
            SwrveHelper.Shuffle(placematData.npcs);
            // Each bag goes to the first eligible npc in the shuffled order. A bag with no
            // eligible npc left is not placed and its coins are not carried.
            if (placematData.npcs != null && coinBagCoinCounts != null)
            {
                for (int i = 0; i < coinBagCoinCounts.Count; i++)
                {
                    for (int j = 0; j < placematData.npcs.Length; j++)
                    {
                        var npcId = placematData.npcs[j].npcId;
                        if (!CanHasCoin(npcId))
                        {
                            // this npc doesn't take coins
                            continue;
                        }
                        if (placematData.npcs[j].location == "INVENTORY")
                        {
                            // don't put coins on npcs in the inventory
                            continue;
                        }
                        if (placematData.npcs[j].HasCoinBag)
                        {
                            // A saved bag with zero coins is cleared and this npc is reused for
                            // the new bag.
                            if (placematData.npcs[j].CoinsInBag <= 0)
                            {
                                LogIt.Error(this, "Found coin bag with zero coins.");
                                // treat this one as available
                                var temp = placematData.npcs[j];
                                temp.HasCoinBag = false;
                                temp.CoinsInBag = 0;
                                placematData.npcs[j] = temp;
                            }
                            else
                            {
                                // this npc already has a non-zero bag 
                                continue;
                            }
                        }
                        // add the bag
                        var tempNpc = placematData.npcs[j];
                        tempNpc.HasCoinBag = true;
                        var bagCoinCount = coinBagCoinCounts[i];
                        if (bagCoinCount <= 0)
                        {
                            LogIt.Error(this, "Why are we trying to put " + bagCoinCount + " coins in the bag?");
                        }
                        tempNpc.CoinsInBag = coinBagCoinCounts[i];
                        placematData.npcs[j] = tempNpc;
                        break;
                    }
                }
            }

            // Written back before stamping and saving so the new bag flags reach the save.
            SaveService.playerData.placematPositions = placematData;

            SetLastTimeCoinsSpawned(now);

            SaveService.Save(false);
        }

        /// <summary>
        /// Populate PlacematViewModels with existing CoinBags and Unity objects accompanying them.
        /// </summary>
        private void InstantiateVisibleTappableBags()
        {
            if (m_placematViewModel == null)
            {
                LogIt.Error(this, $"{nameof(InstantiateVisibleTappableBags)} has a null value");
                return;
            }

            // bag the data so taps can be registered and coins allocated correctly						
            if (m_placematViewModel.GetNpcsCountOnGrid() == 0)
            {
                // this is possible if the user has not smurfed any lannodex
                LogIt.Warn(this, nameof(InstantiateVisibleTappableBags) + " : There are no npcs on the grid to spawn bags on");
                return;
            }

            NpcPlacematData[] npcData = SaveService.playerData.placematPositions.npcs;

            IPlacematNpcViewModel[] placematNpcs = m_placematViewModel.NpcViewModels;
            if (placematNpcs == null)
            {
                LogIt.Error(this, "Unable to GetPlacematNpcs.");
                return;
            }



            // spawn bags for the npc that have coin bags:
            for (int i = 0; i < npcData.Length; i++)
            {
                if (!npcData[i].HasCoinBag)
                {
                    continue;
                }
                var coinCount = npcData[i].CoinsInBag;
                if (coinCount <= 0)
                {
                    LogIt.Error(this, "Cannot put an empty bag on an npc.");
                    continue;
                }

                var npcUniuqeId = npcData[i].npcId;
                if (string.IsNullOrEmpty(npcUniuqeId))
                {
                    LogIt.Error(this, "null or empty npcId");
                    continue;
                }

                bool foundMivilinVm = false;
                // There is no break, so every view model with this id receives a SpawnBag
                // callback.
                for (int v = 0; v < placematNpcs.Length; v++)
                {
                    var placematNpc = placematNpcs[v];
                    if (placematNpc == null || string.IsNullOrEmpty(placematNpc.UniqueNpcId))
                    {
                        LogIt.Error(this, "null npc or missing npcId");
                        continue;
                    }

                    if (placematNpc.UniqueNpcId == npcUniuqeId)
                    {
                        foundMivilinVm = true;
                        SpawnBag(placematNpc, coinCount);
                    }
                }

                if (!foundMivilinVm)
                {
                    // We have a coin bag that we can't instantiate.
                    LogIt.Warn(this, $"Unable to find the placematNpc for " + npcUniuqeId + " to spawn a bag on them. The npc might be in the inventory or some other location");
                }
            }
        }

        private int GetCountOfNpcsThatGiveCoins(NpcPlacematData[] npcs)
        {
            // filter on coin-able npcs only
            if (npcs == null || npcs.Length <= 0)
            {
                LogIt.Error(this, "GetCountOfNpcsThatGiveCoins is missing npcs");
                return 0;
            }
            if (m_mivilinDatabase == null)
            {
                LogIt.Error(this, "GetCountOfNpcsThatGiveCoins has a null m_mivilinDatabase");
                return 0;
            }
            int result = 0;
            for (int i = 0; i < npcs.Length; i++)
            {
                var npcId = npcs[i].npcId;
                if (string.IsNullOrEmpty(npcId))
                {
                    LogIt.Error(this, "empty npcId in GetCountOfNpcsThatGiveCoins");
                    continue;
                }
                if (CanHasCoin(npcs[i].npcId))
                {
                    result++;
                }
            }
            return result;
        }
        /// <summary>
        /// Only npcs whose data has type MIVILIN give coins; unknown ids count as not giving coins.
        /// </summary>
        private bool CanHasCoin(string npcId)
        {
            if (string.IsNullOrEmpty(npcId))
            {
                LogIt.Error(this, "CanHasCoin is missing a npcId");
                return false;
            }
            if (m_mivilinDatabase == null)
            {
                LogIt.Error(this, "null m_mivilinDatabase in CanHasCoin");
                return false;
            }
            MivilinData mivilinData;
            if (m_mivilinDatabase.TryGetData(npcId, out mivilinData))
            {
                return mivilinData.npcType == NpcType.MIVILIN;
            }
            else
            {
                LogIt.Error(this, "CanHasCoin doesn't recognize npcId " + npcId);
                return false;
            }
        }

        /// <summary>
        /// Same count as CountExistingBags, but static and without logging.
        /// </summary>
        public static int GetBagCount(NpcPlacematData[] placematPositionsNpcs)
        {
            if (placematPositionsNpcs == null)
            {
                return 0;
            }
            // loop through npcs, count the number of bags
            var bagCount = 0;
            for (var i = 0; i < placematPositionsNpcs.Length; i++)
            {
                if (placematPositionsNpcs[i].HasCoinBag)
                {
                    bagCount++;
                }
            }
            return bagCount;
        }

        /// <summary>
        /// A MinValue stamp makes every slot of today up to now count. Saved bag records are not
        /// cleared here, so their bags are rebuilt along with new ones and count toward
        /// MAX_BAGS_AT_A_TIME.
        /// </summary>
        public void PerformBagCheat()
        {
            // Reset Timer
            SetLastTimeCoinsSpawned(DateTimeOffset.MinValue);

            // Delete all bags on the board
            for (var i = _mCoinBags.Count - 1; i >= 0; i--)
            {
                Destroy(_mCoinBags[i].gameObject);
            }

            _mCoinBags.Clear();

            // Clear dictionary counts
            CoinCountByBagId.Clear();

            SpawnCoinBags();
        }
    }
}
