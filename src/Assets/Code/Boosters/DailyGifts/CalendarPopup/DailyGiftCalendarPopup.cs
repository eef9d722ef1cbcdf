/*
 * Shows the seven-day daily-gift calendar. Setting dailyGiftDay turns on the images of every day
 * reached in the current week, pops in the newest day's second image, and picks which seventh-day
 * gift object is shown. The setter is the only place these images and objects change, so
 * isProjectorUnlocked has to be set before dailyGiftDay for the seventh-day choice to take effect.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using DG.Tweening;

namespace QuameVio.Lannodex
{
    public class DailyGiftCalendarPopup : ClosePopup
    {
        //////////////////////////////////////////////////////////
        // Serialized Fields
        //////////////////////////////////////////////////////////
       
        [SerializeField]
        public UnityEngine.UI.Image[] m_dayOneImages;
        [SerializeField]
        public UnityEngine.UI.Image[] m_dayTwoImages;
        [SerializeField]
        public UnityEngine.UI.Image[] m_dayThreeImages;
        [SerializeField]
        public UnityEngine.UI.Image[] m_dayFourImages;
        [SerializeField]
        public UnityEngine.UI.Image[] m_dayFiveImages;
        [SerializeField]
        public UnityEngine.UI.Image[] m_daySixImages;
        [SerializeField]
        public UnityEngine.UI.Image[] m_daySevenImages;

        [SerializeField]
        private GameObject m_gift7Object;
        [SerializeField]
        private GameObject m_mivilinLilyGift7Object;

        /// <summary>
        /// Read only inside the dailyGiftDay setter; changing it later has no visible effect until
        /// the day is set again.
        /// </summary>
        [HideInInspector]
        public bool isProjectorUnlocked=false;



        // Current day is 1 + progress, looping around 7.
        private int m_dailyGiftDay;
        public int dailyGiftDay
        {
            get { return m_dailyGiftDay; }
            set
            {
                Debug.Log("DailyGiftCalendarPopup got dailyGiftDay " + value);
                m_dailyGiftDay = value;

                // Position in the seven-day cycle, 0..6 for a non-negative day. Day 3 gives 3, so
                // days one to three are shown and days four to seven hidden. Day 7 or 14 gives 0,
                // which shows all seven days as a completed week.
                int dayModOfLastMonth = m_dailyGiftDay % 7;

                for(int x = 0; x < m_dayOneImages.Length; x++)
                {
                    // Each day's images are active once that day has been reached in the week or
                    // the remainder is 0.
                    m_dayOneImages[x].gameObject.SetActive(dayModOfLastMonth >= 1 || dayModOfLastMonth == 0);
                }
                for (int x = 0; x < m_dayTwoImages.Length; x++)
                {
                    m_dayTwoImages[x].gameObject.SetActive(dayModOfLastMonth >= 2 || dayModOfLastMonth == 0);
                }
                for (int x = 0; x < m_dayThreeImages.Length; x++)
                {
                    m_dayThreeImages[x].gameObject.SetActive(dayModOfLastMonth >= 3 || dayModOfLastMonth == 0);
                }
                for (int x = 0; x < m_dayFourImages.Length; x++)
                {
                    m_dayFourImages[x].gameObject.SetActive(dayModOfLastMonth >= 4 || dayModOfLastMonth == 0);
                }
                for (int x = 0; x < m_dayFiveImages.Length; x++)
                {
                    m_dayFiveImages[x].gameObject.SetActive(dayModOfLastMonth >= 5 || dayModOfLastMonth == 0);
                }
                for (int x = 0; x < m_daySixImages.Length; x++)
                {
                    m_daySixImages[x].gameObject.SetActive(dayModOfLastMonth >= 6 || dayModOfLastMonth == 0);
                }
                for (int x = 0; x < m_daySevenImages.Length; x++)
                {
                    m_daySevenImages[x].gameObject.SetActive(dayModOfLastMonth >= 7 || dayModOfLastMonth == 0);
                }

                //animation
                if (dayModOfLastMonth == 1)
                {
                    // The current day's second image is scaled to zero and grown back to full size
                    // over 0.5 s after a 0.5 s delay, so each array needs at least two images. A
                    // remainder of 0 matches no branch and runs no pop-in.
                    m_dayOneImages[1].transform.localScale = Vector3.zero;
                    m_dayOneImages[1].transform.DOScale(1, 0.5f).SetDelay(0.5f);
                }
                else if (dayModOfLastMonth == 2)
                {
                    m_dayTwoImages[1].transform.localScale = Vector3.zero;
                    m_dayTwoImages[1].transform.DOScale(1, 0.5f).SetDelay(0.5f);
                }
                else if (dayModOfLastMonth == 3)
                {
                    m_dayThreeImages[1].transform.localScale = Vector3.zero;
                    m_dayThreeImages[1].transform.DOScale(1, 0.5f).SetDelay(0.5f);
                }
                else if (dayModOfLastMonth == 4)
                {
                    m_dayFourImages[1].transform.localScale = Vector3.zero;
                    m_dayFourImages[1].transform.DOScale(1, 0.5f).SetDelay(0.5f);
                }
                else if (dayModOfLastMonth == 5)
                {
                    m_dayFiveImages[1].transform.localScale = Vector3.zero;
                    m_dayFiveImages[1].transform.DOScale(1, 0.5f).SetDelay(0.5f);
                }
                else if (dayModOfLastMonth == 6)
                {
                    m_daySixImages[1].transform.localScale = Vector3.zero;
                    m_daySixImages[1].transform.DOScale(1, 0.5f).SetDelay(0.5f);
                }
                else if (dayModOfLastMonth == 7)
                {
                    m_daySevenImages[1].transform.localScale = Vector3.zero;
                    m_daySevenImages[1].transform.DOScale(1, 0.5f).SetDelay(0.5f);
                }

                // Final Projector Gift
                if(isProjectorUnlocked==true)
                {
                    // Exactly one of the two seventh-day objects is active after every set:
                    // m_gift7Object when the projector is unlocked, m_mivilinLilyGift7Object
                    // otherwise.
                    m_mivilinLilyGift7Object.SetActive(false);
                    m_gift7Object.SetActive(true);
                }
                else
                {
                    m_mivilinLilyGift7Object.SetActive(true);
                    m_gift7Object.SetActive(false);
                }

            }

        }


    }
}
