/*
 * Drives one pooled coin that bursts outward in a random direction and then flies to a HUD target,
 * reporting back through a one-shot callback. InitAndFlyToHud stores the bag id, target and
 * callback, then starts the flight coroutine. The coroutine picks a random burst duration and
 * distance from serialized ranges and overlaps the start of the HUD flight with the end of the
 * burst. When the coin arrives, or when the loading screen's pre-load event fires, the callback
 * runs once and is cleared. Spawning subscribes to that event, and despawning unsubscribes and
 * drops the callback.
 */
using UnityEngine;
using System.Collections;
using System;

namespace QuameVio.Lannodex
{
    public class CoinBagCoin : BasePoolable, IPlacematRepositionable
    {
        // Properties
        public int BagId { get; private set; }
        /// <summary>
        /// Explicit interface implementation exposes the component's own transform to placemat
        /// repositioning code.
        /// </summary>
        Transform IPlacematRepositionable.transform { get { return this.transform; } }

        // Variables
        event Action<CoinBagCoin> FinishedFlyingToHudCallback;
        [SerializeField]
        ParticleSystem m_trail;
        Transform _mHudTarget;

        [SerializeField]
        float m_burstMinDistance = 200f;
        [SerializeField]
        float m_burstMaxDistance = 400f;
        [SerializeField]
        float m_burstMinTime = .25f;
        [SerializeField]
        float m_burstMaxTime = .4f;

        [SerializeField]
        float m_flyToHudTime = .8f;

        [SerializeField]
        float m_burstAndFlyOverlapTime = .25f;  // You can have a few (25%) overlap between the burst time and the fly in time...

        // Functions
        void AnnounceFinishedFlyingToHud()
        {
            if (FinishedFlyingToHudCallback != null)
            {
                FinishedFlyingToHudCallback(this);
                // Clearing after the call makes the callback fire at most once, whether the flight
                // ends first or the level pre-load event arrives first.
                FinishedFlyingToHudCallback = null;
            }
        }

        public override void OnSpawn()
        {
            base.OnSpawn();

            //We used to register to the On Loading Screen Show event.  However, sometimes the registration would fail and the following coin would never clear...
            BubbleShooter.LoadingScreen.PreLoadLevelEvent -= AnnounceFinishedFlyingToHud;
            BubbleShooter.LoadingScreen.PreLoadLevelEvent += AnnounceFinishedFlyingToHud;
        }

        public override void OnDespawn()
        {
            base.OnDespawn();
            BubbleShooter.LoadingScreen.PreLoadLevelEvent -= AnnounceFinishedFlyingToHud;
            FinishedFlyingToHudCallback = null;
        }

        IEnumerator BurstAndFlyToHudRoutine()
        {
            Vector2 direction = UnityEngine.Random.insideUnitCircle.normalized;

            float startTime = Time.time;

            //Get Burst time range and select a random time for the burst
            float burstDuration = GetBurstTimeLength();
            float burstDistance = GetBurstDistance();

            float burstEndTime = startTime + burstDuration;

            //Figure out fly time based on when burst is ending...
            float flyStartTime = burstEndTime - m_burstAndFlyOverlapTime;   // Overlap like a domino...
            if (flyStartTime < startTime)
            {
                LogIt.Error(this, "burst time was not long enough to overlap.");
                flyStartTime = startTime;
            }
            float flyDuration = m_flyToHudTime;
            float flyEndTime = flyStartTime + flyDuration;
            // Example: a 0.1 second flight with a 0.4 second burst and 0.25 overlap would start at
            // 0.15 and end at 0.25, before the burst ends at 0.4. The flight is then stretched to
            // the burst duration and ends at 0.55.
            if (flyEndTime < burstEndTime)
            {
                LogIt.Error(this, "fly time was not long enough to cover burst overlap.");
                flyDuration = burstDuration;
                flyEndTime = flyStartTime + flyDuration;
            }

            //Start Playing the trail and set it to local position...
            ParticleSystem.MainModule pMain = m_trail.main;
            pMain.simulationSpace = ParticleSystemSimulationSpace.Custom;
            // Simulating the trail in the parent's space keeps the particles relative to the
            // parent during the flight.
            pMain.customSimulationSpace = this.transform.parent;
            m_trail.Play();

            float totalBurstDistanceLastFrame = 0;
            Vector3 virtualFlightStartPosition = transform.position;
            while (Time.time <= flyEndTime)
            {
                if (Time.time <= burstEndTime)
                {
                    //Burst...
                    float t = Time.time - startTime;
                    float evalBurstDistance = Interpolate.EaseOutCubic(0, burstDistance, t, burstDuration);

                    // Figure out how much to move this frame...
                    float moveDistanceThisFrame = evalBurstDistance - totalBurstDistanceLastFrame;
                    totalBurstDistanceLastFrame = evalBurstDistance;

                    Vector3 positionBeforeThisFrame = transform.position;
                    transform.localPosition += moveDistanceThisFrame * (Vector3)direction;
                    Vector3 thisFrameDisplacement = transform.position - positionBeforeThisFrame;
                    // The world-space burst displacement is accumulated separately. This lets the
                    // flight lerp from where the burst alone would have carried the coin, even
                    // while the flight overwrites the real position during the overlap.
                    virtualFlightStartPosition += thisFrameDisplacement;
                }

                if (flyStartTime <= Time.time && Time.time <= flyEndTime)
                {
                    //Fly...
                    float t = Time.time - flyStartTime;
                    float evaluatedFlyDistance = Interpolate.EaseInCubic(0, 1, t, flyDuration);
                    Vector3 hudPos = Vector3.Lerp(virtualFlightStartPosition, _mHudTarget.position, evaluatedFlyDistance);   // lerp position to account for up/down bob
                    transform.position = hudPos;
                }
                yield return null;
            }

            //Finish at HUD...
            transform.position = _mHudTarget.position;

            //Wait for transform to be set
            yield return null;

            //Stop the trail...
            m_trail.Stop();
            // Returns the trail to world simulation once the coin no longer follows the parent.
            pMain.simulationSpace = ParticleSystemSimulationSpace.World;

            AnnounceFinishedFlyingToHud();
		}

        float GetBurstDistance()
        {
            // Ordering the serialized pair with Min and Max gives Random.Range a valid range even
            // if the inspector values are entered reversed. GetBurstTimeLength does the same for
            // durations.
            float minDistance = Mathf.Min(m_burstMinDistance, m_burstMaxDistance);
            float maxDistance = Mathf.Max(m_burstMinDistance, m_burstMaxDistance);
            return UnityEngine.Random.Range(minDistance, maxDistance);
        }

        float GetBurstTimeLength()
        {
            float minTime = Mathf.Min(m_burstMinTime, m_burstMaxTime);
            float maxTime = Mathf.Max(m_burstMinTime, m_burstMaxTime);
            return UnityEngine.Random.Range(minTime, maxTime);
        }

        public void InitAndFlyToHud(int bagId, Transform hudTargetTransform, Action<CoinBagCoin> reachedHudCallback)
        {
			FinishedFlyingToHudCallback = reachedHudCallback;
			BagId = bagId;
            _mHudTarget = hudTargetTransform;

            // The coroutine reads the callback, bag id and target, so they are stored before it
            // starts.
            StartCoroutine(BurstAndFlyToHudRoutine());
        }
    } //End class
} //End Namespace
