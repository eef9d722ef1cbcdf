/*
 * Defines the NPC animation commands that concrete MonoBehaviour controllers implement: skin
 * choice, reaction states and named clip playback. Callers can then drive an NPC without knowing
 * how it is rendered.
 */
namespace QuameVio.Lannodex
{
    using System;
    using UnityEngine;

    public abstract class BaseNpcAnimationController : MonoBehaviour
    {
        public abstract void SetSkin(string skinName);

        public abstract void Idle();

        public abstract void Hit();

        public abstract void Miss();

        public abstract void Super();

        public abstract void Win();

        /// <summary>
        /// Only losing and one-shot clip playback take a completion callback, and here it may be
        /// left out.
        /// </summary>
        public abstract void Lose(Action finishedCallback = null);

        public abstract void LoopSuperMivilinAnim(string animClipName);

        public abstract void PlaySuperMivilinAnim(string animClipName, Action finishedCallback);
    }
}
