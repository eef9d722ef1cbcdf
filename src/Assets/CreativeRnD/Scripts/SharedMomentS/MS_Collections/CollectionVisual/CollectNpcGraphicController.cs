/*
 * Applies tint and sprite changes to an NPC's UI art for collection screens. It targets a UI Image
 * and, for tinting, a Spine SkeletonGraphic among its children. References not assigned in the
 * Inspector are looked up among the children on first use. SetSortingLayer has no effect for this
 * controller.
 */
namespace QuameVio.Lannodex
{
    using UnityEngine;
    using UnityEngine.UI;
    using Spine.Unity;


    public class CollectNpcGraphicController : MonoBehaviour, ICollectionAnimationController
    {
        [SerializeField]
        private Image m_graphicImage;
        [SerializeField]
        private Transform m_artScalerRoot;

        public Transform ArtScalerRoot
        {
            get
            {
                return m_artScalerRoot;
            }
        }

        /// <summary>
        /// Not serialized; it is filled only by the child lookup in SetColor.
        /// </summary>
        SkeletonGraphic m_cachedSkeletonGraphic;

        public void SetColor(Color _color)
        {

            // The lookup runs only when both references are missing. If the Image is already set,
            // the skeleton is never searched for and only the Image is tinted.
            if (m_graphicImage == null && m_cachedSkeletonGraphic == null)
            {
                m_graphicImage = GetComponentInChildren<Image>();
                m_cachedSkeletonGraphic = GetComponentInChildren<SkeletonGraphic>();
            }

            if (m_graphicImage != null)
            {
                m_graphicImage.color = _color;
            }

            if(m_cachedSkeletonGraphic != null)
            {
                m_cachedSkeletonGraphic.color = _color;
            }
        }

        public void SetSortingLayer(string sortingLayer)
        {
            // Nothing to do here.
        }

        public void SetSprite(Sprite _npcSprite)
        {
            // Calls on an inactive object return at once, so a sprite set while hidden is dropped
            // rather than applied later.
            if (!this.gameObject.activeInHierarchy)
            {
                return;
            }

            if (m_graphicImage == null)
            {
                try
                {
                    m_graphicImage = GetComponentInChildren<Image>();
                }
                catch (System.Exception ex)
                {
                    LogIt.Error("CollectNpcGraphicController", "Received " + ex + ": " + ex.Message);
                }
                
            }

            if (m_graphicImage != null)
            {
                m_graphicImage.sprite = _npcSprite;
            }
        }

        /// <summary>
        /// Explicit interface member that returns the component's own transform to callers holding
        /// the interface type.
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
