/*
 * Gives the same controller contract for a UI SkeletonGraphic. It reads the animation state and
 * skeleton data live from the component instead of caching them.
 */
namespace QuameVio.Lannodex
{
    using Spine;
    using UnityEngine;
    using Spine.Unity;

    public class NpcSkeletonGraphicController : BaseNpcSpineAnimationController
    {
        [SerializeField]
        private SkeletonGraphic m_skeletonGraphic;

        protected override Spine.AnimationState animationState
        {
            get
            {
                return m_skeletonGraphic.AnimationState;
            }
        }

        /// <summary>
        /// The value is read from the component on every access, so it does not depend on any Start
        /// step having run first.
        /// </summary>
        protected override SkeletonData skeletonData
        {
            get
            {
                return m_skeletonGraphic.SkeletonData;
            }
        }

        public override void SetSkin(string skinName)
        {
            if (m_skeletonGraphic != null)
            {
                m_skeletonGraphic.Skeleton.SetSkin(skinName);
            }
        }
    }
}
