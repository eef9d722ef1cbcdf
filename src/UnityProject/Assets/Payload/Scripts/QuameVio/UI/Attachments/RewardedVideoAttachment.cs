using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A watch-video button that Attach moves onto an attach point with a reward name. On click it
/// shows a rewarded video for its placement and then detaches itself to its default parent, far off
/// screen. If the placement is _NONE, it logs an error and stays attached. If no video is ready, it
/// detaches without showing one. The watched callback only sets a flag, and onVideoWatched
/// subscribers fire only when the close callback follows a completed watch. The flag then resets
/// for the next video.
/// </summary>
public class RewardedVideoAttachment : MonoBehaviour 
{
    [SerializeField] private Button btnWatch;
    [SerializeField] private Transform defaultParent;

    private string rewardForVideo;
    
    private Transform attachPoint;

    [HideInInspector] public Sony.AdLocation placement;
    
    public event Action onVideoWatched;
    private bool didWatchVideo;
    
    private void Awake()
    {
        btnWatch.onClick.AddListener(OnWatchButtonClicked);
    }
    
    public void Attach(Transform attachPoint, string rewardName)
    {
        transform.SetParent(attachPoint);
        transform.position = attachPoint.position;
        rewardForVideo = rewardName;
        transform.localScale = Vector3.one;
    }

    public void Detach()
    {
        transform.SetParent(defaultParent);
        this.transform.position = new Vector3(-3000, 0, 0);
    }
    
    private void OnWatchButtonClicked()
    {
        if (placement == Sony.AdLocation._NONE)
        {
            Debug.LogError("You have not set the AdLocation for this.");
            return;
        }

        if (Sony.Advertising.IsVideoReadyAndAvailable(placement))
        {
            Sony.Advertising.ShowRewardedVideo(placement, rewardForVideo, OnVideoWatched, OnVideoClosed);
        }
        
        Detach();
    }

    private void OnVideoWatched()
    {
        didWatchVideo = true;
    }

    private void OnVideoClosed()
    {
        if (onVideoWatched != null && didWatchVideo)
            onVideoWatched();

        didWatchVideo = false;
    }
}
