/*
 * Tracks one player's running quest: its id, cohort, reward, expiration, progress count, extension
 * count and flags, while the static quest field shared by every instance supplies the mission
 * type, targets, amount, durations and costs. Gameplay events reach BubblePopped, SuperActivated
 * and WinLevel, and each raises progress only when the shared definition's mission type matches
 * its event. The remaining methods combine this state with that definition to give the progress
 * ratio, time left, time spent, extension cost and pay-to-win cost. The static field must be set
 * before these calls; three of them log and return a fallback when it is null.
 */
using UnityEngine;
using QuameVio.BubbleShooter;
using System;

namespace QuameVio.Lannodex
{
    public class ActivePapaQuest
    {
        /// <summary>
        /// Copies every stored value, so later changes to the copy's progress, extensions or flags
        /// leave the original as it was.
        /// </summary>
        public ActivePapaQuest(ActivePapaQuest original)
        {
            papaQuestId = original.papaQuestId;
            questCohort = original.questCohort;
            plannedReward = original.plannedReward;
            expiration = original.expiration;
            progress = original.progress;
            extentions = original.extentions;
            playerHasSeen = original.playerHasSeen;
            paidToWin = original.paidToWin;
        }

        /// <summary>
        /// plannedReward keeps its empty-string initializer; progress and extentions start at zero
        /// and both flags at false.
        /// </summary>
        public ActivePapaQuest(string missionId, string cohort, DateTimeOffset aExpiration)
        {
            papaQuestId = missionId;
            questCohort = cohort;
            expiration = aExpiration;
        }

        public ActivePapaQuest(string missionId, string cohort, DateTimeOffset aExpiration, string reward)
        {
            papaQuestId = missionId;
            questCohort = cohort;
            expiration = aExpiration;
            plannedReward = reward;
        }

        /// <summary>
        /// The playerAccepted argument is stored in playerHasSeen.
        /// </summary>
        public ActivePapaQuest(string missionId, string cohort, DateTimeOffset aExpiration, string reward, int aProgress, int aExtentions,
                               bool playerAccepted, bool aPaidToWin)
        {
            papaQuestId = missionId;
            questCohort = cohort;
            plannedReward = reward;
            expiration = aExpiration;
            progress = aProgress;
            extentions = aExtentions;
            playerHasSeen = playerAccepted;
            paidToWin = aPaidToWin;
        }

        public string papaQuestId;
        public string questCohort;
        public string plannedReward = string.Empty;
        public DateTimeOffset expiration { get; set; }

        public int progress { get; set; }
        public int extentions { get; set; }
        public bool playerHasSeen { get; set; }
        public bool paidToWin { get; set; }

        /// <summary>
        /// The hash depends only on expiration, so two quests with different ids but the same
        /// expiration hash alike; Equals is not overridden here, so equality stays by reference.
        /// </summary>
        public override int GetHashCode()
        {
            return expiration.GetHashCode();
        }

        #region Mission Criteria
        /// <summary>
        /// Static, so every instance reads the same definition; the progress methods below test its
        /// mission type before counting anything.
        /// </summary>
        public static PapaQuestData quest;

        public void BubblePopped(IBubble bubble)
        {
            if (quest.missionType == PapaMissionType.PopBubbles)
            {
                ColoredBubbleBase colored = bubble as ColoredBubbleBase;
                // Bubbles that are not ColoredBubbleBase never count toward progress.
                if (colored != null)
                {
                    // An empty color list means any colored bubble counts once.
                    if (quest.color.Count == 0)
                    {
                        progress += 1;
                    }
                    else
                    {
                        // Each listed color that matches adds one, so a bubble matching two
                        // entries adds two.
                        for (int i = 0; i < quest.color.Count; ++i)
                        {
                            if (quest.color[i].IsColor(colored.bubbleColorMask))
                            {
                                progress += 1;
                            }
                        }
                    }
                }
            }
        }

        public void SuperActivated(string super)
        {
            if (quest.missionType == PapaMissionType.UseSuper)
            {
                Debug.Log("Care about Super");
                // An empty superType list means any super counts; otherwise the name is compared
                // against each entry.
                if (quest.superType.Count == 0)
                {
                    Debug.Log("Any Super Active");
                    progress += 1;
                }
                else
                {
                    for (int i = 0; i < quest.superType.Count; ++i)
                    {
                        Debug.Log("Looking for '" + quest.superType[i] + "' found '" + super + "'");
                        if (quest.superType[i] == super)
                        {
                            progress += 1;
                        }
                    }
                }
            }
        }

        public void WinLevel(string super)
        {
            // Win levels are filtered through the same superType list, matched against the string
            // passed in.
            if (quest.missionType == PapaMissionType.WinLevels)
            {
                Debug.Log("Care about Win");
                if (quest.superType.Count == 0)
                {
                    Debug.Log("Any Win");
                    progress += 1;
                }
                else
                {
                    for (int i = 0; i < quest.superType.Count; ++i)
                    {
                        Debug.Log("Looking for '" + quest.superType[i] + "' found '" + super + "'");
                        if (quest.superType[i] == super)
                        {
                            progress += 1;
                        }
                    }
                }
            }
        }
        #endregion

        public override string ToString()
        {
            string retVal = string.Empty;

            retVal += "papaQuestId '" + papaQuestId + "'";
            retVal += ", plannedReward '" + plannedReward + "'";
            retVal += ", expiration '" + expiration + "'";
            retVal += ", progress '" + progress + "'";
            retVal += ", playerHasSeen '" + playerHasSeen + "'";
            retVal += ", questCohort '" + questCohort + "'";
            return retVal;
        }

        /// <summary>
        /// Example: progress 3 with amount 10 gives 0.3.
        /// </summary>
        public float GetProgressRatio()
        {
            float divisor = 0f;

            if(quest == null)
            {
                LogIt.Error(this, "GetProgressRatio has a null quest");
            }
            else
            {
                divisor = quest.amount;
            }

            // With a missing definition or zero amount the divisor becomes progress, giving 1, or
            // 1 when progress is 0, giving 0.
            if(divisor == 0f)
            {
                LogIt.Error(this, "GetProgressRatio divide by zero");
                divisor = progress != 0f ? progress : 1;
            }
            return progress / divisor;
        }

        public TimeSpan TimeRemaining()
        {
            // Turns negative once the expiration has passed.
            return expiration.Subtract(DateTimeOffset.Now);
        }

        public string TimeRemainingText()
        {
            string retVal = string.Empty;

            // Gives an empty string when the quest has already expired.
            if (DateTimeOffset.Compare(expiration, DateTimeOffset.Now) > 0)
            {
                TimeSpan span = TimeRemaining();
                // Days are folded into hours, so 1 day 2 hours 5 minutes shows as "26:05:00".
                retVal = string.Format(@"{0:00}:{1:00}:{2:00}", span.Hours + (span.Days * 24), span.Minutes, span.Seconds);
            }
            else
            {
                retVal = string.Empty;
            }

            return retVal;
        }

        public TimeSpan TimeSpent()
        {
            if(quest == null)
            {
                LogIt.Error(this, "TimeSpent has a null quest");
                return new TimeSpan();
            }

            // Full duration plus granted extension hours minus what remains. Example: 1 day, 0
            // hours, extentionHours 6, one extension, 10 hours left gives 24 - 10 + 6 = 20 hours.
            return new TimeSpan((quest.durationDays * 24) + quest.durationHours, 0, 0) - TimeRemaining() + new TimeSpan(quest.extentionHours * extentions, 0, 0);
        }

        public int ExtentionCost()
        {
            if (quest == null)
            {
                LogIt.Error(this, "null quest");
                return -1;
            }

            // The multiplier grows with each extension already bought and is capped at 4: none
            // gives 1x base cost, three or more give 4x.
            int multiple = extentions + 1;
            if (multiple > 4)
            {
                multiple = 4;
            }

            int cost = multiple * quest.baseExtentionCost;
            return cost;
        }

        public int PayToWinCost()
        {
            // Price falls linearly to half as progress reaches amount. Example: progress 5, amount
            // 10 gives 0.75; with basePayToWinCost 200 that is 150.
            float ratio = 1f - ((float)progress/(float)quest.amount * 0.5f);
            ratio *= quest.basePayToWinCost;
            // Subtracting the remainder truncates to a multiple of 10, so 157.5 becomes 150.
            return (int)(ratio - (ratio % 10)); 
        }
    }
}
