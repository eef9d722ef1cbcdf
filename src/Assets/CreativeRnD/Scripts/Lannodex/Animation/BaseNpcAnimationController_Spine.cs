/*
 * Plays Spine NPC clips on track 0 of an animation state supplied by a subclass, and runs
 * completion callbacks for one-shot clips. Lose and PlaySuperMivilinAnim store the clip name and
 * callback in shared fields and subscribe HandleAnimEnd, which fires the callback when that clip
 * completes. Hit, Miss, Super and Win queue the first idle clip after their one-shot clip. A
 * separate Complete handler, bound once animationState exists, swaps looping idles by weighted
 * draw whenever an idle clip finishes.
 */
namespace QuameVio.Lannodex
{
    using System;
    using System.Collections;
    using UnityEngine;
    using Spine;

    /// <summary>
    /// Subclasses supply animationState and skeletonData; every method here reaches Spine only
    /// through these two properties.
    /// </summary>
    public abstract class BaseNpcSpineAnimationController : BaseNpcAnimationController
    {
        /// <summary>
        /// Entry 0 is the idle queued after each one-shot clip, so the array needs at least one
        /// element. The weights of all entries feed the idle raffle.
        /// </summary>
        [SerializeField]
        private IdleClip[] m_idleClips;

        [SerializeField]
        private SometimesClip m_hitClip;

        [SerializeField]
        private SometimesClip m_missClip;

        [SerializeField]
        private string m_superClipName = "Super";

        [SerializeField]
        private string m_winClipName;

        [SerializeField]
        private string m_loseClipName = "Lose";

        protected abstract Spine.AnimationState animationState
        {
            get;
        }

        protected abstract SkeletonData skeletonData
        {
            get;
        }

        /// <summary>
        /// These two fields are shared by Lose, PlaySuperMivilinAnim and HandleAnimEnd. A later
        /// call overwrites an earlier callback, so only the most recent one can fire.
        /// </summary>
        private string m_playingAnimClipName;
        private Action m_animFinishedCallback;

        private Raffle<string> m_idleRaffle;
        private void Awake()
        {
            m_idleRaffle = new Raffle<string>();
        }

        public override void Idle()
        {
            LogIt.Warn("Use animator states, not code to change animations!");
            animationState.SetAnimation(0, m_idleClips[0].name, true);
        }

        public override void Lose(Action finishedCallback = null)
        {
            // If any check fails, the callback still runs at once, so a caller waiting on the lose
            // clip is not left hanging.
            if (animationState == null || string.IsNullOrEmpty(m_loseClipName) || !HasClip(m_loseClipName))
            {
                LogIt.Error("NpcAnimationController", "Null m_loseClipName or missing m_loseClipName");
                if (finishedCallback != null)
                {
                    finishedCallback();
                }
                return;
            }

            m_playingAnimClipName = m_loseClipName;
            // Removing the handler before adding it keeps HandleAnimEnd subscribed once, however
            // many times this runs.
            animationState.Complete -= HandleAnimEnd;
            animationState.Complete += HandleAnimEnd;
            m_animFinishedCallback = finishedCallback;

            animationState.SetAnimation(0, m_loseClipName, false);
        }

        public override void Hit()
        {
            LogIt.Warn("Use animators not code to switch Spine animation clips!");
            if (animationState == null || string.IsNullOrEmpty(m_hitClip.name) || !HasClip(m_hitClip.name))
            {
                return;
            }
            // Random.value lies in [0,1]. With chance 0.3, a draw of 0.2 plays the hit clip and a
            // draw of 0.7 skips it.
            if (UnityEngine.Random.value <= m_hitClip.chance)
            {
                animationState.SetAnimation(0, m_hitClip.name, false);
                // Delay 0 queues the looping idle to follow the hit clip once it ends, rather than
                // cutting it short.
                animationState.AddAnimation(0, m_idleClips[0].name, true, 0f);
            }
            
        }

        public override void Miss()
        {
            if (animationState == null || string.IsNullOrEmpty(m_missClip.name) || !HasClip(m_missClip.name))
            {
                return;
            }
            if(UnityEngine.Random.value <= m_missClip.chance)
            {
                animationState.SetAnimation(0, m_missClip.name, false);
                animationState.AddAnimation(0, m_idleClips[0].name, true, 0f);
            }
            
        }

        public override void Super()
        {
            LogIt.Warn("Use animators not code to switch Spine animation clips!");
            if (animationState == null || string.IsNullOrEmpty(m_superClipName))
            {
                LogIt.Error("NpcAnimationController", "Null m_skeletonAnimation or missing m_superClipName");
                return;
            }

            // A configured name the skeleton lacks returns quietly, unlike an empty name, which
            // logs an error.
            if(HasClip(m_superClipName) == false)
            {
                return;
            }
            animationState.SetAnimation(0, m_superClipName, false);
            animationState.AddAnimation(0, m_idleClips[0].name, true, 0f);
        }

        public override void Win()
        {
            LogIt.Warn("Use animators not code to switch Spine animation clips!");
            if (animationState == null || string.IsNullOrEmpty(m_winClipName) || !HasClip(m_winClipName))
            {
                LogIt.Error("NpcAnimationController", "Null m_winClipName or missing m_winClipName");
                return;
            }

            // Clearing the track drops the current entry and anything queued, so the win clip does
            // not wait behind a pending clip.
            animationState.ClearTrack(0);
            animationState.SetAnimation(0, m_winClipName, false);
            animationState.AddAnimation(0, m_idleClips[0].name, true, 0f);
        }

        public override void LoopSuperMivilinAnim(string animClipName)
        {
            LogIt.Warn("Use animators not code to switch Spine animation clips!");
            if (animationState == null)
            {
                return;
            }
            bool loopClipFound = HasClip(animClipName);
            if (loopClipFound == false)
            {
                LogIt.Error("MivilinBoard", "Unable to find " + animClipName);
                return;
            }
            // The clip loops until another call replaces it. No completion callback is involved.
            animationState.SetAnimation(0, animClipName, true);
        }

        

        /// <summary>
        /// Returns false when skeletonData is null, so callers treat absent data the same as an
        /// absent clip.
        /// </summary>
        private bool HasClip(string animClipName)
        {
            if (skeletonData == null)
            {
                return false;
            }

            Spine.Animation anim = skeletonData.FindAnimation(animClipName);
            if (anim == null)
            {
                return false;
            }
            return true;
        }

        public override void PlaySuperMivilinAnim(string animClipName, Action finishedCallback)
        {
            LogIt.Warn("Use animators not code to switch Spine animation clips!");
            m_playingAnimClipName = animClipName;
            m_animFinishedCallback = finishedCallback;
            if (animationState == null)
            {
                if (finishedCallback != null)
                {
                    finishedCallback();
                }
                return;
            }

            if (HasClip(animClipName))
            {
                animationState.Complete -= HandleAnimEnd;
                animationState.Complete += HandleAnimEnd;
                // The track is cleared so the requested clip starts now and nothing queued earlier
                // plays after it.
                animationState.ClearTrack(0);
                animationState.SetAnimation(0, m_playingAnimClipName, false);
            }
            else
            {
                // The callback runs before the error is logged, so the caller proceeds even though
                // nothing played.
                if(finishedCallback != null)
                {
                    finishedCallback();
                }
                LogIt.Error("BaseNpcSpineAnimationController", "PlaySuperMivilinAnim(" + animClipName + ", Action) cannot find clip " + animClipName);
                return;
            }
        }

        private void OnEnable()
        {
            StartCoroutine(Bind());
        }

        /// <summary>
        /// Waits one frame at a time until the subclass's animationState exists, then subscribes
        /// HandleComplete for idle rotation.
        /// </summary>
        private IEnumerator Bind()
        {
            while (animationState == null)
            {
                yield return null;
            }

            animationState.Complete += HandleComplete;
        }

        private void OnDisable()
        {
            if(animationState != null)
            {
                animationState.Complete -= HandleComplete;
            }
        }

        private void HandleComplete(TrackEntry trackEntry)
        {
            // With fewer than two idle clips there is nothing to choose between, so the looping
            // idle simply keeps looping.
            if (m_idleClips != null && m_idleClips.Length >= 2)
            {
                if (IsIdleClip(trackEntry))
                {
                    PlayRandomIdle();
                }
            }
        }

        private void PlayRandomIdle()
        {
            if (m_idleClips == null || m_idleRaffle == null)
            {
                LogIt.Warn("BaseNpcSpineAnimationController", "null m_idleClips or m_idleRaffle");
                return;
            }

            // Weights are rebuilt from m_idleClips on every call, so the draw always matches the
            // array's current contents.
            m_idleRaffle.ClearAllWeights();
            for (int i = 0; i < m_idleClips.Length; i++)
            {
                m_idleRaffle.SetWeight(m_idleClips[i].name, m_idleClips[i].weight);
            }

            string winner = m_idleRaffle.PickWinner();

            // already playing!
            if (animationState.GetCurrent(0).animation.name == winner)
            {
                return;
            }

            // Delay 0 on a looping entry starts the winner when the current idle finishes its
            // cycle.
            animationState.AddAnimation(0, winner, true, 0f);
        }

        private bool IsIdleClip(TrackEntry trackEntry)
        {
            if (m_idleClips == null)
            {
                LogIt.Warn("BaseNpcSpineAnimationController", "null m_idleClips");
                return false;
            }

            string name = trackEntry.animation.name;
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }

            for (int i = 0; i < m_idleClips.Length; i++)
            {
                if (name == m_idleClips[i].name)
                {
                    return true;
                }
            }

            return false;
        }

        private void HandleAnimEnd(TrackEntry trackEntry)
        {
            // Only the stored clip's completion fires the callback and unsubscribes. Completions
            // of other clips are logged, and the handler stays attached.
            if (trackEntry.Animation.name == m_playingAnimClipName)
            {
                animationState.Complete -= HandleAnimEnd;
                if (m_animFinishedCallback != null)
                {
                    m_animFinishedCallback();
                }
                return;
            }
            else
            {
                LogIt.Log("Got the end of " + trackEntry.Animation.name);
            }
        }
    }
}
