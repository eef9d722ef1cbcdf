/*
 * Shows one booster's icon, looked up in the icon database, and its quantity.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio
{
    namespace Lannodex
    {
        public class BoosterInfoHud : MonoBehaviour
        {
            [SerializeField]
            Image m_boosterImageIcon;

            [SerializeField]
            Text m_boosterQty;

            [SerializeField]
            IconDatabase m_iconDatabase;

            public void UpdateData(BoosterTouple boosterTouple)
            {
                m_boosterImageIcon.sprite = m_iconDatabase.GetIcon(boosterTouple);
                // A quantity of 3 displays as "x 3".
                m_boosterQty.text = "x " + boosterTouple.quantity;
            }
        }
    }
}
