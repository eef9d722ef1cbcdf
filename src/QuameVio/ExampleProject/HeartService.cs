/*
 * Heart replenishment timer for Lannodex player data, whose base-class persistence goes to the
 * LannodexSaveService singleton through the saveService override.
 */
using QuameVio.BubbleShooter;
using QuameVio.MultiData;
using UnityEngine;

namespace QuameVio.ExampleProject {
    public class HeartService : BaseHeartReplenishTimerService<Lannodex.LannodexPlayerData> {
        #region Service Accessor
        private Lannodex.LannodexSaveService projectSaveService => Lannodex.LannodexSaveService.Instance;
        protected override BaseSaveService<Lannodex.LannodexPlayerData> saveService => projectSaveService;
        #endregion Service Accessor
    }

}
