// Stand-in for Google Mobile Ads (GoogleMobileAds.Api: RewardBasedVideoAd, AdRequest, Reward, AdFailedToLoadEventArgs):
// LoadAd loads the next frame; Show opens, starts, rewards and closes the video over the following frames.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
        public bool? TagForChildDirectedTreatment { get; private set; }

        public class Builder
        {
            bool? m_childDirected;

            public Builder TagForChildDirectedTreatment(bool tagForChildDirectedTreatment)
            {
                m_childDirected = tagForChildDirectedTreatment;
                return this;
            }

            public AdRequest Build()
            {
                return new AdRequest { TagForChildDirectedTreatment = m_childDirected };
            }
        }
    }

    public class Reward : EventArgs
    {
        public string Type { get; set; }
        public double Amount { get; set; }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class RewardBasedVideoAd
    {
        static RewardBasedVideoAd s_instance;

        bool m_loaded;
        bool m_loading;

        public event EventHandler<EventArgs> OnAdLoaded;
        /// <summary>
        /// OnAdFailedToLoad and OnAdLeavingApplication are never raised in this stub and every load
        /// succeeds, whereas the real SDK reports failed loads and clicks that leave the app.
        /// </summary>
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        static RewardBasedVideoAd()
        {
            StandIn.Host.OnReset += () => s_instance = null;
        }

        RewardBasedVideoAd()
        {
        }

        public static RewardBasedVideoAd Instance
        {
            get { return s_instance ?? (s_instance = new RewardBasedVideoAd()); }
        }

        public void LoadAd(AdRequest request, string adUnitId)
        {
            if (m_loading)
            {
                return;
            }
            m_loading = true;
            StandIn.Later.Call(() =>
            {
                m_loading = false;
                m_loaded = true;
                StandIn.Host.WriteLog("[Ads] rewarded video loaded (" + adUnitId + ", child-directed: " + request.TagForChildDirectedTreatment + ")");
                OnAdLoaded?.Invoke(this, EventArgs.Empty);
            });
        }

        public bool IsLoaded()
        {
            return m_loaded;
        }

        public void Show()
        {
            if (!m_loaded)
            {
                return;
            }
            m_loaded = false;
            StandIn.Host.WriteLog("[Ads] rewarded video shown");
            StandIn.Later.Call(() => OnAdOpening?.Invoke(this, EventArgs.Empty), 1);
            StandIn.Later.Call(() => OnAdStarted?.Invoke(this, EventArgs.Empty), 2);
            // The reward is fixed at type "Reward", amount 1; the real SDK passes the reward set
            // up for the ad unit.
            StandIn.Later.Call(() => OnAdRewarded?.Invoke(this, new Reward { Type = "Reward", Amount = 1 }), 3);
            StandIn.Later.Call(() => OnAdClosed?.Invoke(this, EventArgs.Empty), 4);
        }
    }
}
