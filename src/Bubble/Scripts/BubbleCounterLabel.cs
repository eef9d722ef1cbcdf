/*
 * Shows a BubbleQueue's remaining bubble count on a child TextMesh, or an infinity symbol when the
 * queue is infinite. The bubbleCount setter is the one path that writes the text and, when an
 * Animator is assigned, its integer parameter. Start fills the value in from the queue, and while
 * the component is enabled the queue's BubbleCountChangeEvent keeps it current.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
  public class BubbleCounterLabel : MonoBehaviour
  {
    [SerializeField]
    private BubbleQueue bubbleQueue;
    [SerializeField]
    private TextMesh textMesh;
    [SerializeField]
    private GameObject infinitySymbol;
    [SerializeField]
    private Animator bubbleCountAnimator;
    [SerializeField]
    private string countParameter;

    private int m_bubbleCount;
    public int bubbleCount
    {
      get { return m_bubbleCount; }
      set
      {
        m_bubbleCount = value;
        textMesh.text = string.Empty + m_bubbleCount;
        if (bubbleCountAnimator)
        {
          bubbleCountAnimator.SetInteger (countParameter, m_bubbleCount);
        }
      }
    }

    void Start ()
    {
      // Replaces any serialized TextMesh with the first one found on this object or its children.
      textMesh = GetComponentInChildren<TextMesh> ();
      textMesh.text = string.Empty + bubbleQueue.bubbleCount;
      // An infinite queue gets empty text and the symbol, and the setter is skipped, so the
      // Animator is not updated.
      if (bubbleQueue.isBubbleInfinite)
      {
        textMesh.text = string.Empty;
        infinitySymbol.SetActive (true);
      } else
      {
        bubbleCount = bubbleQueue.bubbleCount;
      }
    }

    void OnEnable ()
    {
      if (bubbleQueue)
      {
        bubbleQueue.BubbleCountChangeEvent += OnBubbleCountChanged;
      }
    }

    void OnDisable ()
    {
      if (bubbleQueue)
      {
        bubbleQueue.BubbleCountChangeEvent -= OnBubbleCountChanged;
      }
    }

    void OnBubbleCountChanged (int newAmount, bool hasBeenLow)
    {
      // Counts are not shown for an infinite queue, so the display keeps the symbol.
      if (bubbleQueue.isBubbleInfinite)
      {
        return;
      }
      bubbleCount = newAmount;
    }
  }
}
