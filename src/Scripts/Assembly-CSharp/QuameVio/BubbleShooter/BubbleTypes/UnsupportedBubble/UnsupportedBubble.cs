/*
 * A placeholder bubble type whose only behaviour is to spawn `artPrefab` as its art after the base
 * spawn logic has run.
 */
namespace QuameVio.BubbleShooter
{
    using UnityEngine;

    public class UnsupportedBubble : BaseBubble
    {
        #region Public Fields

        public GameObject artPrefab;

        #endregion

        #region Public Properties

        public virtual bool isLayer
        {
            get { return false; }
        }

        #endregion

        #region Public Methods

        public override void OnSpawn()
        {
            base.OnSpawn();
            SetArt(this.artPrefab, artPlacement);
        }

        #endregion
    }
}
