/*
 * Debug label that shows how far a bubble queue's count has moved since StartCounting was called.
 * Update refreshes the label each frame until the fireworks start event fires, fireworks are seen
 * playing, or StopCounting runs. Clearing the references stops the updates and leaves the last
 * value on screen.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

public class DebugLevelEditorExtraBubbleCount : MonoBehaviour {

	[SerializeField] private Text m_bubbleCount;
	
	private BubbleFireworkLauncher fireworks;

    private BubbleQueue queue;

    private int startCount;

	private void Awake () 
	{
		m_bubbleCount.enabled = false;
	}

    internal void StartCounting(BubbleQueue bubbleQueue, BubbleFireworkLauncher fireworksLauncher)
    {
        LogIt.Log(this, "Got bubbleQueue with hashcode " + bubbleQueue.GetHashCode());
        // start counting
        m_bubbleCount.enabled = true;
        queue = bubbleQueue;
        startCount = queue.bubbleCount;
        fireworks = fireworksLauncher;
        // Removing the handler before adding it stops a repeated StartCounting from leaving
        // duplicate handlers.
        fireworks.BubbleFireworkStartEvent -= HandleFireworksStart;
        fireworks.BubbleFireworkStartEvent += HandleFireworksStart;
    }

    private void HandleFireworksStart()
    {
        if (fireworks != null)
        {
            fireworks.BubbleFireworkStartEvent -= HandleFireworksStart;
        }
        StopCounting();
    }

    private void Update () 
	{
        if (queue != null && fireworks != null)
		{
			// Shows the difference from the starting count: for example, a start of 20 and a
			// current count of 23 shows "3", and a current count of 17 shows "-3".
			m_bubbleCount.text = (queue.bubbleCount - startCount).ToString();
            if (fireworks.isPlaying)
			{
				// Clearing both references freezes the label at the value just written.
				fireworks = null;
				queue = null;
			}
		}
	}

	internal void StopCounting()
	{
        // stop counting
		queue = null;
		fireworks = null;
	}
}
