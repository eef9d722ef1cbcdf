/*
 * Launches a burst of physics-driven bubbles from the queue's firework spawn point and pops each
 * one after a random delay. Init must supply the board and queue first. StartBubbleFireworks then
 * empties the queue and runs one coroutine that spawns bubbles at a fixed interval, ends the show
 * once the launch window has passed, and waits for every launched bubble to report its pop end
 * before stopping the sound. Start, launch, pop and end events let other code follow a run, and
 * isPlaying drives an optional VFX Animator bool.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
  public class BubbleFireworkLauncher : MonoBehaviour
  {
    /// <summary>
    /// Upper bound on the gap between launches; it also limits the launch window to 0.1 s per
    /// bubble.
    /// </summary>
    private const float MIN_INTERVAL_BETWEEN_BUBBLES = 0.1f;

    public event System.Action BubbleFireworkStartEvent;
    public event System.Action BubbleFireworkEndEvent;    
    public event System.Action<IBubble> BubbleLaunchedEvent;
    public event System.Action<IBubble> BubblePopEndedEvent;

    public int bubbleCount { get; private set; }

    public float verticalForce = 800f;
    public float minHorizontalForce = -150f;
    public float maxHorizontalForce = 150f;
    public float minTorque;
    public float maxTorque;
    public float minPopDelay = 4f;
    public float maxPopDelay = 4f;

    [SerializeField]
    private float maxTimeLaunching = 1.5f;
    [SerializeField]
    private Animator vfxAnimator;
    [SerializeField]
    private string vfxOnParameter;
    [SerializeField]
    private AudioClip bubbleFireSfx;

    private bool m_isPlaying;
    public bool isPlaying
    {
      get { return m_isPlaying; }
      private set
      {
        m_isPlaying = value;
        if (vfxAnimator)
        {
          vfxAnimator.SetBool (vfxOnParameter, m_isPlaying);
        }
      }
    }

    /// <summary>
    /// Launched and popped counts are compared at the end of a run, and the sequence waits until
    /// they match.
    /// </summary>
    private int launchedBubbleCount;
    private int poppedBubbleCount;
    /// <summary>
    /// Time added up by Timer, compared against maxTimeLaunching to decide when the end event is
    /// raised.
    /// </summary>
    private float time;

    public BubbleQueue bubbleQueue { get; private set; }

    public IBoard board { get; private set; }

    #region Initialization

    public void Init (IBoard board, BubbleQueue bubbleQueue)
    {
      this.board = board;
      this.bubbleQueue = bubbleQueue;
    }

    #endregion

    #region BubbleFireworks

    public void StartBubbleFireworks (int bubbleCount)
    {
      // Empties the queue first; each launch then takes a bubble from GenerateNewBubble using the
      // board's level colors.
      bubbleQueue.ClearQueue ();
      this.bubbleCount = bubbleCount;

      StartCoroutine (BubbleFireworksSequence ());
    }

    private IEnumerator BubbleFireworksSequence ()
    {
      isPlaying = true;

      if (BubbleFireworkStartEvent != null)
      {
        BubbleFireworkStartEvent ();
      }

      launchedBubbleCount = 0;
      poppedBubbleCount = 0;

      // With a count of zero or less, nothing launches and the run only raises the start and end
      // events.
      if (bubbleCount > 0)
      {
        // Example: 5 bubbles with a 1.5 s window give an interval of min(0.1, 0.3) = 0.1, and the
        // window becomes min(0.5, 1.5) = 0.5 s. With 30 bubbles the interval is 0.05 and the
        // window stays 1.5 s.
        var interval = Mathf.Min (MIN_INTERVAL_BETWEEN_BUBBLES, maxTimeLaunching / bubbleCount);
        
        // This writes the serialized field, so the new value carries into later runs.
        maxTimeLaunching = Mathf.Min (MIN_INTERVAL_BETWEEN_BUBBLES * bubbleCount, maxTimeLaunching);

        int audioId = 0;
        // audioId means something only when audioPlaying is true; it is used to stop the effect
        // after every bubble has popped.
        bool audioPlaying =
        (
          bubbleFireSfx && AudioManager.instance.PlaySoundEffect (bubbleFireSfx, out audioId)
        );

        time = 0;
        while (bubbleCount > 0)
        {
          IBubble bubble;
          bubbleQueue.GenerateNewBubble (board.levelBubbleColors, out bubble);
          // The counter drops even when no bubble is produced, so the loop ends after the
          // requested number of attempts.
          bubbleCount -= 1;

          if (bubble != null)
          {
            // Set bubble rigidBody started pos and move the bubble there
            bubble.gameObject.layer = (int)LayerMaskConfig.Bubble;
            bubble.gameObject.transform.position = bubbleQueue.bubbleFireworkSpawnPoint.position;
            bubble.gameObject.transform.localScale = Vector3.one;
            // Clearing popSfx on a BaseBubble keeps single pops silent during the firework.
            var baseBubble = bubble as BaseBubble;
            if (baseBubble != null)
            {
              baseBubble.popSfx = null;
            }
            // A Rigidbody2D is added to each bubble and removed again in SchedulePop just before
            // the pop.
            var currentBubbleRigidBody = bubble.gameObject.AddComponent<Rigidbody2D> ();
            currentBubbleRigidBody.isKinematic = false;
            currentBubbleRigidBody.AddForce (Vector2.up * verticalForce + Vector2.right * 
                                             Random.Range (minHorizontalForce, maxHorizontalForce));

            var torque = Random.Range (minTorque, maxTorque);
            currentBubbleRigidBody.AddTorque (torque);

            var popDelay = Random.Range (minPopDelay, maxPopDelay);
            StartCoroutine (SchedulePop (bubble, popDelay));

            launchedBubbleCount++;

            if (BubbleLaunchedEvent != null)
            {
              BubbleLaunchedEvent (bubble);
            }
          }

          yield return StartCoroutine (Timer (interval));
          // The end event can fire while bubbles are still launching; the isPlaying check limits
          // it to one call.
          if (isPlaying && time >= maxTimeLaunching)
          {
            isPlaying = false;
            if (BubbleFireworkEndEvent != null)
            {
              BubbleFireworkEndEvent ();
            }
          }
        }

        // wait until all bubbles complete their animation
        while (launchedBubbleCount != poppedBubbleCount)
        {
          yield return null;
        }

        if (audioPlaying)
        {
          AudioManager.instance.StopSoundEffect (audioId);
        }
      }

      // Covers runs whose window never ran out, including runs with no bubbles, so each run still
      // raises the end event.
      if (isPlaying)
      {
        isPlaying = false;
        if (BubbleFireworkEndEvent != null)
        {
          BubbleFireworkEndEvent ();
        }
      }

      // Launch and pop subscribers are dropped after each run and must subscribe again before the
      // next one.
      BubbleLaunchedEvent = null;
      BubblePopEndedEvent = null;
    }

    private IEnumerator Timer (float delay)
    {
      float elapsedTime = 0f;
      // Adds up whole frame deltas, so the time waited can pass delay by up to one frame.
      while (elapsedTime < delay)
      {
        elapsedTime += Time.deltaTime;
        yield return null;
      }
      // Every Timer adds to the shared time field, including the pop delays run by SchedulePop.
      time += elapsedTime;
    }

    private IEnumerator SchedulePop (IBubble bubble, float delay)
    {
      yield return StartCoroutine (Timer (delay));

      // Subscribes before calling Pop so that the pop end reaches OnBubblePopped.
      bubble.PopEndEvent += OnBubblePopped;
      var bubbleRigidBody = bubble.gameObject.GetComponent<Rigidbody2D> ();
      // Removing the Rigidbody2D stops the bubble's physics motion before it pops.
      Destroy (bubbleRigidBody);
      bubble.Pop ();
    }

    private void OnBubblePopped (IBubble bubble)
    {
      // Unsubscribes so that each bubble is counted once.
      bubble.PopEndEvent -= OnBubblePopped;

      poppedBubbleCount++;

      if (BubblePopEndedEvent != null)
      {
        BubblePopEndedEvent (bubble);
      }
    }

    internal void Finish ()
    {
      // Only logs an error; nothing is reset.
      if (bubbleCount != 0)
      {
        LogIt.Error ("BubbleFireworkLauncher", "Finish had a non zero bubbleCount.");
      }
    }

    #endregion
  }
}
