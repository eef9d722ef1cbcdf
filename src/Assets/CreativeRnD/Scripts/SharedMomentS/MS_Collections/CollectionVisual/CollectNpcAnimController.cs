/*
 * Drives a collection-screen NPC through a Unity Animator and adjusts how its art is drawn.
 * Animator parameters such as PickedUp, Walking, Direction, NpcType and Wave are set only when an
 * animator is present. Walking, Direction and Wave are also set only when the controller declares
 * that parameter. Sorting layer, order and tint go to the SkeletonAnimator's MeshRenderer when one
 * is assigned; otherwise they fall back to child renderers, a child SkeletonAnimation or a child
 * SpriteRenderer. SetSkeletonAnimator swaps the skeleton at runtime, takes the Animator from it
 * and clears the cached Spine renderer so later sorting calls look it up again.
 */
namespace QuameVio.Lannodex
{
    using UnityEngine;
    using UnityEngine.UI;
    using Spine.Unity;

    public class CollectNpcAnimController : MonoBehaviour, ICollectionAnimationController
    {
        [SerializeField]
        private SkeletonAnimator m_skeletonAnimator;

        [SerializeField]
        private Animator m_animator;

        [SerializeField]
        private Graphic m_clickTarget;
        
        [SerializeField]
        private Transform m_artScalerRoot;

        [SerializeField]
        private Transform m_artRoot;

        private const string PickedUpParameterName = "PickedUp";
        private const string WalkingParameterName = "Walking";
        private const string DirectionParameterX = "PosX";
        private const string DirectionParameterY = "PosY";
        
        /// <summary>
        /// The UI Graphic that receives clicks for this NPC, exposed through the interface.
        /// </summary>
        public Graphic clickTarget
        {
            get { return m_clickTarget; }
        }

        public Transform ArtScalerRoot
        {
            get
            {
                return m_artScalerRoot;
            }
        }

        public Transform ArtRoot
        {
            get
            {
                return m_artRoot;
            }
        }

        /// <summary>
        /// These caches are filled lazily by SetSortingLayer and SetSortingOrder. The Spine
        /// renderer cache is reset whenever the skeleton is replaced.
        /// </summary>
        private MeshRenderer m_cachedSpineRenderer;
        private Renderer[] m_cachedRenderers;
        private SkeletonAnimation m_cachedSkeletonAnimation;
        public bool pickedUp
        {
            get
            {
                // Reads false when no animator is assigned, instead of throwing.
                return m_animator && m_animator.GetBool(PickedUpParameterName);
            }
            set
            {
                if (m_animator)
                {
                    m_animator.SetBool(PickedUpParameterName, value);
                }
            }
        }

        public bool IsWalking
        {
            get
            {
                // safety
                if(m_animator == null)
                {
                    return false;
                }

                return m_animator.GetBool(WalkingParameterName);
            }
            set
            {
                // safety
                if (m_animator == null)
                {
                    return;
                }
                // The parameter list is scanned first so a controller without a Walking parameter
                // is left untouched.
                foreach (var animParam in m_animator.parameters)
                {
                    if (animParam.name == WalkingParameterName)
                    {
                        m_animator.SetBool(WalkingParameterName, value);
                        break;
                    }
                }
            }
        }

        private Vector2 m_directionBackingField;
        public Vector2 Direction
        {
            get
            {
                return m_directionBackingField;
            }
            set
            {
                // no significant change => abort
                if ((m_directionBackingField - value).sqrMagnitude <= float.Epsilon)
                {
                    return;
                }

                m_directionBackingField = value;

                // still nothing
                if (m_animator == null)
                {
                    return;
                }

                foreach (var animParam in m_animator.parameters)
                {
                    if (animParam.name == "Direction")
                    {
                        m_animator.SetInteger("Direction", GetDirectionIntegerForAnimator(m_directionBackingField));
                    }
                }
            }
        }

        /// <summary>
        /// Maps the vector's quadrant to an Animator integer. (1,-1) gives 1, (1,1) gives 3, (-1,1)
        /// gives 2 and (-1,-1) gives 4. Zero on an axis counts as x &gt;= 0 or y &lt;= 0, so (0,0)
        /// gives 1.
        /// </summary>
        private int GetDirectionIntegerForAnimator(Vector2 dir)
        {
            bool x = dir.x >= 0;
            bool y = dir.y <= 0;

            if (x)
            {
                return y ? 1 : 3;
            }
            else
            {
                return y ? 4 : 2;
            }
        }

        public void SetAnimatorNpcType(int animatorNpcType)
        {
            if (m_animator == null)
            {
                LogIt.Warn("Animator is not set for this object.");
                return;
            }

            m_animator.SetInteger("NpcType", animatorNpcType);
            // A random idle offset in [0,1] and a speed multiplier between 0.9 and 1.1 keep
            // several NPCs from animating in lockstep.
            m_animator.SetFloat("IdleOffset", Random.value); // scatter them
            m_animator.SetFloat("SpeedMultiplier", Random.Range(0.9f, 1.1f));

            // The trigger is set last, after NpcType and the two floats, so those values are
            // already in place when it fires.
            m_animator.SetTrigger("RefreshNpcType");
        }

        public void SetSortingLayer(string sortingLayer)
        {
            if(m_skeletonAnimator != null)
            {
                // The MeshRenderer is fetched only once per skeleton, and the cache is reset in
                // SetSkeletonAnimator.
                if (m_cachedSpineRenderer == null)
                {
                    m_cachedSpineRenderer = m_skeletonAnimator.GetComponent<MeshRenderer>();
                }

                if (m_cachedSpineRenderer != null)
                {
                    m_cachedSpineRenderer.sortingLayerName = sortingLayer;
                }
                else
                {
                    LogIt.Error(this, "Unable to find the MeshRenderer attached to m_skeletonAnimator");
                }
            }
            else
            {
                // The child search runs only while the renderer cache is empty and no
                // SkeletonAnimation has been cached. Once a SkeletonAnimation is found, the search
                // is not repeated.
                if (m_cachedRenderers == null || (m_cachedRenderers != null && m_cachedRenderers.Length == 0))
                {
                    if (m_cachedSkeletonAnimation == null)
                    {
                        m_cachedRenderers = GetComponentsInChildren<Renderer>();
                        m_cachedSkeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
                    }
                }

                // All child renderers take the layer. The SkeletonAnimation's MeshRenderer is
                // tried only when that array is empty.
                if (m_cachedRenderers != null && m_cachedRenderers.Length > 0)
                {
                    for (int i = 0; i < m_cachedRenderers.Length; i++)
                    {
                        m_cachedRenderers[i].sortingLayerName = sortingLayer;
                    }
                }
                else if (m_cachedSkeletonAnimation != null)
                {
                    if (m_cachedSpineRenderer == null)
                    {
                        m_cachedSpineRenderer = m_cachedSkeletonAnimation.GetComponent<MeshRenderer>();
                    }
                    if (m_cachedSpineRenderer != null)
                    {
                        m_cachedSpineRenderer.sortingLayerName = sortingLayer;
                    }
                }
                else
                {
                    LogIt.Warn(this, "SetSortingLayer is not having any effect.");
                }
            }
        }

        /// <summary>
        /// Follows the same lookup order and caching as SetSortingLayer, but sets sortingOrder.
        /// </summary>
        public void SetSortingOrder(int order)
        {
            if (m_skeletonAnimator != null)
            {
                if (m_cachedSpineRenderer == null)
                {
                    m_cachedSpineRenderer = m_skeletonAnimator.GetComponent<MeshRenderer>();
                }

                if (m_cachedSpineRenderer != null)
                {
                    m_cachedSpineRenderer.sortingOrder = order;
                }
                else
                {
                    LogIt.Error(this, "Unable to find the MeshRenderer attached to m_skeletonAnimator");
                }
            }
            else
            {
                if(m_cachedRenderers == null || (m_cachedRenderers != null && m_cachedRenderers.Length == 0))
                {
                    if (m_cachedSkeletonAnimation == null)
                    {
                        m_cachedRenderers = GetComponentsInChildren<Renderer>();
                        m_cachedSkeletonAnimation = GetComponentInChildren<SkeletonAnimation>();
                    }
                }

                if (m_cachedRenderers != null && m_cachedRenderers.Length > 0)
                {
                    for (int i = 0; i < m_cachedRenderers.Length; i++)
                    {
                        m_cachedRenderers[i].sortingOrder = order;
                    }
                }
                else if (m_cachedSkeletonAnimation != null)
                {
                    if(m_cachedSpineRenderer == null)
                    {
                        m_cachedSpineRenderer = m_cachedSkeletonAnimation.GetComponent<MeshRenderer>();
                    }
                    if (m_cachedSpineRenderer != null)
                    {
                        m_cachedSpineRenderer.sortingOrder = order;
                    }
                }
                else
                {
                    LogIt.Warn(this, "SetSortingLayer is not having any effect.");
                }
            }
        }

        public void SetAlpha(float alpha = 1f)
        {
            if (m_skeletonAnimator != null)
            {
                // Alpha applies only to a Spine skeleton. Unlike SetColor, there is no
                // SpriteRenderer fallback.
                this.m_skeletonAnimator.skeleton.a = alpha;
            }
        }

        public void SetColor(Color tempColor)
        {
            if (this.m_skeletonAnimator != null)
            {
                this.m_skeletonAnimator.skeleton.SetColor(tempColor);
            }
            else
            {
                // Without a skeleton, the first SpriteRenderer in the children is tinted. It is
                // looked up again on each call.
                SpriteRenderer spriteRenderer = GetComponentInChildren<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    spriteRenderer.color = tempColor;
                }
            }
        }

        /// <summary>
        /// Expects an Animator on the same object as the new SkeletonAnimator, because its
        /// controller is assigned right away.
        /// </summary>
        public void SetSkeletonAnimator(SkeletonAnimator _skeletonAnimator, RuntimeAnimatorController _animatorController)
        {
            this.m_skeletonAnimator = _skeletonAnimator;
            // Clearing the cached renderer makes the next sorting call fetch the new skeleton's
            // MeshRenderer.
            this.m_cachedSpineRenderer = null;

            this.m_animator = m_skeletonAnimator.GetComponent<Animator>();
            this.m_animator.runtimeAnimatorController = _animatorController;
        }

        public void Wave()
        {
            // The Wave trigger is set only when the controller declares a Wave parameter.
            // Otherwise the call has no effect.
            if (m_animator != null && m_animator.parameters != null)
            {
                foreach (var animParam in m_animator.parameters)
                {
                    if (animParam != null && animParam.name == "Wave")
                    {
                        this.m_animator.SetTrigger("Wave");
                    }
                }
            }
        }

        /// <summary>
        /// Explicit interface implementation that hands callers this component's own Transform.
        /// </summary>
        Transform ICollectionAnimationController.transform
        {
            get
            {
                return this.transform;
            }
        }
    }
}
