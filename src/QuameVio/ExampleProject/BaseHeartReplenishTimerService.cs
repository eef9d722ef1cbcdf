// Lives kept in the save data: one heart refills every HEART_REGEN_TIME minutes up to HEART_LIMIT, extra hearts sit on
// top of the limit, and an unlimited-hearts booster or event makes playing free until it ends.
using System;
using QuameVio.MultiData;
using UnityEngine;

namespace QuameVio.ExampleProject {
    /// <summary>
    /// Only regular hearts refill over time; extra hearts never regenerate and are spent only when
    /// no regular heart is left.
    /// </summary>
    public abstract class BaseHeartReplenishTimerService<T> : MonoBehaviour, IHeartService where T : class, IPlayerData, IHeart {
        protected abstract BaseSaveService<T> saveService { get; }

        public event Action<int> HeartCountChanged;

        private T playerData {
            get { return saveService != null ? saveService.playerData : null; }
        }

        #region Monobehaviours
        private void Update() {
            ReplenishHearts();
        }
        #endregion Monobehaviours

        #region Hearts
        public int maxHearts {
            get { return GameConstants.GetInt(GameConstants.Keys.MaxHeartLimit); }
        }

        public TimeSpan totalHeartRegenTime {
            get { return TimeSpan.FromMinutes(GameConstants.GetInt(GameConstants.Keys.HeartRegenTime)); }
        }

        /// <summary>
        /// Regular hearts (refilled ones included) plus extra hearts.
        /// </summary>
        public int heartsRemaining {
            get {
                T data = playerData;
                if (data == null) {
                    return 0;
                }

                DateTimeOffset replenishStartTime;
                // This counts refilled hearts without writing them; the save data only catches up
                // in ReplenishHearts.
                return GetRegularHearts(data, DateTimeOffset.UtcNow, out replenishStartTime) + data.extraHearts;
            }
        }

        public int extraHearts {
            get {
                T data = playerData;
                return data != null ? data.extraHearts : 0;
            }
        }

        public bool HasHearts {
            // An unlimited-hearts booster or event makes this true even with zero hearts.
            get { return isUnlimitedHeartsActive || heartsRemaining > 0; }
        }

        /// <summary>
        /// Time until the next regular heart refills; null when the regular hearts are full.
        /// </summary>
        public TimeSpan? timeUntilNextHeart {
            get {
                T data = playerData;
                if (data == null) {
                    return null;
                }

                DateTimeOffset now = DateTimeOffset.UtcNow;
                DateTimeOffset replenishStartTime;
                if (GetRegularHearts(data, now, out replenishStartTime) >= maxHearts) {
                    return null;
                }

                // For example, with a 30-minute regen, a start at 10:00 and a current time of
                // 10:20, this returns 10 minutes.
                return totalHeartRegenTime - (now - replenishStartTime);
            }
        }

        /// <summary>
        /// Spends a regular heart, or an extra heart when no regular one is left. False when there is none.
        /// </summary>
        public bool RemoveHeart() {
            T data = playerData;
            if (data == null) {
                return false;
            }

            // Replenishing first lets the full check see refilled hearts, so the timer is not
            // restarted from a stale count.
            ReplenishHearts();

            if (data.hearts > 0) {
                bool wasFull = data.hearts >= maxHearts;
                data.hearts--;
                // Only the step from full to not full resets the timer; spending while already
                // below max keeps the refill progress.
                if (wasFull && data.hearts < maxHearts) {
                    // the refill timer starts when the first heart is missing
                    data.heartReplenishStartTime = DateTimeOffset.UtcNow;
                }
            }
            else if (data.extraHearts > 0) {
                data.extraHearts--;
            }
            else {
                return false;
            }

            DispatchHeartCountChanged();
            return true;
        }

        /// <summary>
        /// Gives back one regular heart. False when the regular hearts are already full.
        /// </summary>
        public bool AddHeart() {
            T data = playerData;
            if (data == null) {
                return false;
            }

            ReplenishHearts();

            // Extra hearts are not counted; only regular hearts are topped up, and never past max.
            if (data.hearts >= maxHearts) {
                return false;
            }

            data.hearts++;
            DispatchHeartCountChanged();
            return true;
        }

        public void FillHearts() {
            T data = playerData;
            if (data == null) {
                return;
            }

            // Regular hearts already above max are left as they are.
            if (data.hearts < maxHearts) {
                data.hearts = maxHearts;
            }
            DispatchHeartCountChanged();
        }

        public void AddExtraHeart(int count) {
            T data = playerData;
            if (data == null) {
                return;
            }

            data.extraHearts += count;
            DispatchHeartCountChanged();
        }

        /// <summary>
        /// Moves the hearts that refilled since heartReplenishStartTime into the save data.
        /// </summary>
        private void ReplenishHearts() {
            T data = playerData;
            // At or above max nothing refills, and the timer start is left untouched.
            if (data == null || data.hearts >= maxHearts) {
                return;
            }

            DateTimeOffset replenishStartTime;
            int regularHearts = GetRegularHearts(data, DateTimeOffset.UtcNow, out replenishStartTime);
            if (regularHearts == data.hearts) {
                return;
            }

            data.hearts = regularHearts;
            data.heartReplenishStartTime = replenishStartTime;
            DispatchHeartCountChanged();
        }

        /// <summary>
        /// The regular hearts at <paramref name="now"/>, counting the ones refilled since heartReplenishStartTime,
        /// and the time the refill of the next heart started.
        /// </summary>
        private int GetRegularHearts(T data, DateTimeOffset now, out DateTimeOffset replenishStartTime) {
            replenishStartTime = data.heartReplenishStartTime;

            int max = maxHearts;
            if (data.hearts >= max) {
                return data.hearts;
            }

            long regenTicks = totalHeartRegenTime.Ticks;
            long elapsedTicks = (now - data.heartReplenishStartTime).Ticks;
            // A zero or negative regen time disables refilling instead of dividing by zero.
            if (regenTicks <= 0 || elapsedTicks < regenTicks) {
                return data.hearts;
            }

            // For example, 2 hearts, max 5, a 30-minute regen and 75 minutes elapsed gives 2
            // refilled and 4 hearts. The start then moves 60 minutes on, keeping the 15 minutes of
            // progress toward the next heart.
            long refilled = elapsedTicks / regenTicks;
            if (data.hearts + refilled >= max) {
                // On reaching max, the start time is returned unchanged because nothing is
                // refilling.
                return max;
            }

            replenishStartTime = data.heartReplenishStartTime.AddTicks(refilled * regenTicks);
            // Here refilled is below max minus hearts, so the cast to int cannot overflow.
            return data.hearts + (int)refilled;
        }

        private void DispatchHeartCountChanged() {
            if (HeartCountChanged != null) {
                // Listeners receive the total, which includes extra hearts.
                HeartCountChanged(heartsRemaining);
            }
        }
        #endregion Hearts

        #region Unlimited hearts
        public bool isUnlimitedHeartsActive {
            get { return isUnlimitedHeartsBoosterActive || isUnlimitedHeartsEventActive; }
        }

        public bool isUnlimitedHeartsBoosterActive {
            get { return unlimitedHeartsBoosterTimeLeft != null; }
        }

        public bool isUnlimitedHeartsEventActive {
            get { return unlimitedHeartsEventTimeLeft != null; }
        }

        /// <summary>
        /// Time left on the unlimited-hearts booster; null when none is running.
        /// </summary>
        public TimeSpan? unlimitedHeartsBoosterTimeLeft {
            get {
                T data = playerData;
                if (data == null) {
                    return null;
                }

                return GetTimeLeft(data.unlimitedHeartsBoosterEndTime);
            }
        }

        /// <summary>
        /// Time left on the unlimited-hearts event; null when none is running.
        /// </summary>
        public TimeSpan? unlimitedHeartsEventTimeLeft {
            get {
                T data = playerData;
                if (data == null) {
                    return null;
                }

                return GetTimeLeft(data.unlimitedHeartsEventEndTime);
            }
        }

        /// <summary>
        /// Starts an unlimited-hearts booster, or lengthens the running one.
        /// </summary>
        public void GrantUnlimitedHeartsBooster(TimeSpan duration) {
            T data = playerData;
            if (data == null) {
                return;
            }

            DateTimeOffset now = DateTimeOffset.UtcNow;
            // For example, a booster ending in 10 minutes plus a 1-hour grant ends in 1 h 10 min;
            // an expired booster counts from now.
            DateTimeOffset from = data.unlimitedHeartsBoosterEndTime > now ? data.unlimitedHeartsBoosterEndTime : now;
            data.unlimitedHeartsBoosterEndTime = from + duration;
            DispatchHeartCountChanged();
        }

        /// <summary>
        /// Records the unlimited-hearts event window that started at <paramref name="startDate"/>.
        /// </summary>
        public void SetUnlimitedHeartsEvent(DateTimeOffset startDate, TimeSpan duration) {
            T data = playerData;
            if (data == null) {
                return;
            }

            // This replaces any earlier event window; a start date in the past leaves less time,
            // and a window already over reads as inactive.
            data.unlimitedHeartsEventEndTime = startDate + duration;
            DispatchHeartCountChanged();
        }

        private static TimeSpan? GetTimeLeft(DateTimeOffset endTime) {
            TimeSpan timeLeft = endTime - DateTimeOffset.UtcNow;
            // Reaching the end time exactly counts as ended.
            if (timeLeft <= TimeSpan.Zero) {
                return null;
            }
            return timeLeft;
        }
        #endregion Unlimited hearts
    }
}
