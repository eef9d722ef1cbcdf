/*
 * A colored layer bubble that flips between on and off at every turn end. Each state change moves
 * it between board layer 0 (on) and layer 1 (off). Its collider follows the on state at each turn
 * start. When another bubble lands on its cell, it removes itself from the board and returns to
 * the pool.
 */
namespace QuameVio.BubbleShooter
{
    using System.Collections.Generic;

    using UnityEngine;

    public class VanishingBubble : ColoredBubble, IHandleTurnStart, IHandleTurnEnd, IHandleBubbleLanded
    {
        #region Const and Static Fields

        public const int onLayer = 0;
        public const int offLayer = 1;

        #endregion

        #region Fields

        private bool m_isOn;

        #endregion

        #region Public Properties

        public override bool isLayer
        {
            get { return true; }
        }

        public override int layer
        {
            get { return base.layer; }
            // Moves the board entry to match. For example, switching off moves the bubble from
            // (col,row,0) to (col,row,1). The move happens only if the old slot still holds this
            // bubble, so another occupant is never removed.
            protected set
            {
                int prevLayer = base.layer;
                base.layer = value;
                if (prevLayer != base.layer && board != null)
                {
                    if (board.GetCell(col, row, prevLayer) as VanishingBubble != this)
                    {
                        return;
                    }

                    board.RemoveCell(col, row, prevLayer);
                    board.SetCell(col, row, this, base.layer);
                }
            }
        }

        /// <summary>
        /// Setting `isOn` always goes through `layer`, so the board slot stays in step with the
        /// state.
        /// </summary>
        public bool isOn
        {
            get { return m_isOn; }
            set
            {
                m_isOn = value;
                layer = m_isOn ? onLayer : offLayer;

                if (!bubbleArt)
                {
                    return;
                }

                Animator animator = bubbleArt.GetComponent<Animator>();
                if (animator)
                {
                    animator.SetBool("IsOn", m_isOn);
                }
            }
        }

        #endregion

        #region Public Methods

        public virtual void OnTurnEnd()
        {
            if (isDropped || isScheduledToPop || isPopped)
            {
                return;
            }

            isOn = !isOn;
        }

        /// <summary>
        /// The collider is refreshed only at turn start, so a change at turn end takes effect from
        /// the next turn.
        /// </summary>
        public virtual void OnTurnStart()
        {
            collider2d.enabled = isOn;
        }

        /// <summary>
        /// Only a landing on exactly the same column and row counts. The bubble is cleared from its
        /// current layer before it goes back to the pool.
        /// </summary>
        public virtual void OnBubbleLanded(IBubble bubble)
        {
            if (bubble.col != col || bubble.row != row)
            {
                return;
            }

            board.RemoveCell(col, row, layer);
            PoolManager.PoolObject(this);
        }

        /// <summary>
        /// The layer is assigned after `isOn`, so the saved layer wins over the one derived from
        /// the flag. `Convert.ToInt32` accepts boxed numbers of other integer types.
        /// </summary>
        public override void Load(Dictionary<string, object> saveData)
        {
            base.Load(saveData);
            isOn = (bool)saveData["isOn"];
            layer = System.Convert.ToInt32(saveData["layer"]);
        }

        /// <summary>
        /// `Dictionary.Add` throws if the base save data already uses "isOn" or "layer".
        /// </summary>
        public override Dictionary<string, object> GetSaveData()
        {
            Dictionary<string, object> saveDict = base.GetSaveData();
            saveDict.Add("isOn", isOn);
            saveDict.Add("layer", layer);
            return saveDict;
        }

        #endregion

        #region Methods

        protected override void SetArt(GameObject artPrefab, Transform artPlacement)
        {
            base.SetArt(artPrefab, artPlacement);
            if (bubbleArt)
            {
                Animator animator = bubbleArt.GetComponent<Animator>();
                if (animator)
                {
                    animator.SetBool("IsOn", m_isOn);
                }
            }
        }

        #endregion
    }
}
