/*
 * PlayMaker action that holds its state until the Mivilin board's turn lock collection is empty.
 * OnEnter caches the board and ends at once if there are no locks, or if the board or collection
 * is missing. Otherwise OnUpdate polls the count every frame.
 */
using HutongGames.PlayMaker;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.Lannodex
{
	[ActionCategory("Bubble Shooter")]
	public class BubbleShooterWaitForSpecialBubbleActions : BubbleShooterAction 
	{
		public FsmEvent finishEvent;
		private MivilinBoard m_mivilinBoard;
		
		public override void OnEnter()
		{
			base.OnEnter();
			
			m_mivilinBoard  = bubbleShooter.Board as MivilinBoard;

			if (m_mivilinBoard != null && m_mivilinBoard.TurnLocks != null)
			{

				bool shouldEnd = (m_mivilinBoard != null && m_mivilinBoard.TurnLocks.Count <= 0);

				if (shouldEnd)
				{
					Fin();
				}
			}
			else
			{
				LogIt.Warn("Board or the special bubble actions hashset is null");
				Fin();
			}
		}
		
		public override void OnUpdate()
		{
			base.OnUpdate();
			
			// A missing board already ended the action in OnEnter, so there is nothing to poll
			// here.
			if (m_mivilinBoard == null || m_mivilinBoard.TurnLocks == null)
			{
				return;
			}
			
			bool shouldEnd = (m_mivilinBoard != null && m_mivilinBoard.TurnLocks.Count <= 0);

			if (shouldEnd)
			{
				Fin();
			}
		}

		/// <summary>
		/// Sends finishEvent when one is assigned; otherwise calls Finish and lets the state's own
		/// transitions take over.
		/// </summary>
		private void Fin()
		{
			if (finishEvent != null)
			{
				Fsm.Event(finishEvent);
			}
			else
			{
				Finish();
			}
		}
	}
}
