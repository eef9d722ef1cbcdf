/*
 * Unity component exposing two public methods whose calls perform no actions.
 */
using UnityEngine;
using DG.Tweening;

public class BubbleQueueAnimator : MonoBehaviour
{
	public void AddThirdBubble()
	{
	}

	public void AddFourthBubble()
	{
	}
}
