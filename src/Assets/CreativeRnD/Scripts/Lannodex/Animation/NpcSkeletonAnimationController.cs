/*
 * Connects a Spine SkeletonAnimation component to the Spine base class by exposing its animation
 * state, skeleton data and skin switching.
 */
namespace QuameVio.Lannodex
{
    using UnityEngine;
    using Spine;
    using Spine.Unity;

    public class NpcSkeletonAnimationController : BaseNpcSpineAnimationController
    {
        [SerializeField]
        private SkeletonAnimation m_skeletonAnimation;
        /// <summary>
        /// Cached in Start. It stays null before then, and stays null for good if no
        /// SkeletonAnimation is assigned, so skeletonData returns null in those cases.
        /// </summary>
        private SkeletonData m_skelData;

        protected override Spine.AnimationState animationState
        {
            get
            {
                return m_skeletonAnimation.AnimationState;
            }
        }

        protected override SkeletonData skeletonData
        {
            get
            {
                return m_skelData;
            }
        }

        private void Start()
        {
            if(m_skeletonAnimation != null)
            {
                m_skelData = m_skeletonAnimation.skeletonDataAsset.GetSkeletonData(true);
            }
        }

        public override void SetSkin(string skinName)
        {
            // Unity's bool conversion treats an unassigned or destroyed component as false, so the
            // skin change is skipped then.
            if (m_skeletonAnimation)
            {
                m_skeletonAnimation.skeleton.SetSkin(skinName);
            }
        }
    }
}
