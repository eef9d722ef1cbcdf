/*
 * Triggers the board's Mivilin zoom when this PlayMaker action is entered, then finishes in the
 * same call.
 */
using QuameVio.BubbleShooter;
using UnityEngine;
using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
    [ActionCategory("Bubble Shooter")]
    [Tooltip("Zoom in through the Super Mivilin once the level has been won.")]
    public class BubbleShooterWinZoomAction : BubbleShooterAction
    {
        public override void OnEnter()
        {
            base.OnEnter();

            // Each failure path logs and still calls Finish, so the state machine is never left
            // waiting on this action.
            if (bubbleShooter == null  || bubbleShooter.Board == null)
            {
                LogIt.Error(this, "null bubbleShooter or board");
                Finish();
                return;
            }

            // Boards of any other type are rejected, so the zoom runs only on a MivilinBoard.
            MivilinBoard mivilinBoard = bubbleShooter.Board as MivilinBoard;
            if (mivilinBoard == null)
            {
                LogIt.Error(this, "Could not find a MivilinBoard.");
                Finish();
                return;
            }

            mivilinBoard.DoMivilinZoom();

            Finish();
        }
    }
}
