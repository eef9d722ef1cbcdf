/*
 * Displays an item objective as an icon plus a "completed / required" counter. Setting either
 * quantity immediately rewrites the counter text, while setting itemId resolves a sprite through a
 * chain of lookups and swaps it into the image. iconTransform exposes that image's rect.
 */
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SingleItemObjectiveHud : MonoBehaviour
    {
        [SerializeField] Image m_objectiveImage;
        [SerializeField] Text m_objectiveText;
        [SerializeField] IconDatabase m_iconDatabase;
        [SerializeField] MivilinDatabase m_mivilinDatabase;

        int m_completedQuantity;
        int m_requiredQuantity;
        string m_itemId;

        public RectTransform iconTransform
        {
            get
            {
                return this.m_objectiveImage.rectTransform;
            }
        }
        
        public int completedQuantity
        {
            get
            {
                return m_completedQuantity;
            }
            set
            {
                m_completedQuantity = value;
                UpdateObjectiveText();
            }
        }
        
        public int requiredQuantity
        {
            get
            {
                return m_requiredQuantity;
            }
            set
            {
                m_requiredQuantity = value;
                UpdateObjectiveText();
            }
        }
        
        public string itemId
        {
            get
            {
                return m_itemId;
            }
            set
            {
                m_itemId = value;
                Sprite newSprite = null;
                // Without the database, only a warning is logged and newSprite stays null, so the
                // error below is also logged and the image keeps its current sprite.
                if (null == m_mivilinDatabase)
                {
                    Debug.LogWarning("Missing MivilinDatabase on the SingleItemObjectiveHud " + this.name);
                }
                else if (m_mivilinDatabase.NpcExists(m_itemId))
                {
                    // For ids the database recognizes as NPCs, the icon is looked up by the name
                    // the database supplies rather than by the id itself.
                    string iconHashcode = m_mivilinDatabase.GetBubbleIconName(m_itemId);
                    newSprite = m_iconDatabase.GetIcon(iconHashcode);
                }
                else
                {
                    // Fallback order is the icon database by id, then a Resources sprite under
                    // MissionItemSprites, then the mivilinBubble icon.
                    newSprite = m_iconDatabase.GetIcon(m_itemId);
                    if (null == newSprite)
                    {
                        newSprite = Resources.Load<Sprite>("MissionItemSprites/" + m_itemId);
                        if (null == newSprite)
                        {
                            newSprite = m_iconDatabase.GetIcon("mivilinBubble");
                        }    
                    }
                }
                
                // Null here means every lookup failed; the previous sprite is left in place rather
                // than cleared.
                if (null == newSprite)
                {
                    LogIt.Error("SingleItemObjectiveHud", "Unable to find an icon for " + m_itemId);
                }
                else
                {
                    m_objectiveImage.sprite = newSprite;
                }
            }
        }

        void UpdateObjectiveText()
        {
            // Both quantity setters call this, so either may be assigned first; for example, 2
            // completed of 5 required reads "2 / 5".
            m_objectiveText.text = completedQuantity +" / "+ requiredQuantity;
        }
    }
}
