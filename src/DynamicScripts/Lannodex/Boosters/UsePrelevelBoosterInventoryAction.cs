/*
 * A PlayMaker action that, when its state is entered, removes one of each starting booster listed
 * in the level configuration from the player's saved inventory, saves once if anything was
 * removed, and finishes straight away.
 */
namespace QuameVio.Lannodex
{
    using HutongGames.PlayMaker;
    using System.Collections.Generic;
    using BubbleShooter;

    [ActionCategory("Bubble Shooter")]
    public class UsePrelevelBoosterInventoryAction : BubbleShooterAction
    {

        public override void OnEnter()
        {
            base.OnEnter();

            if (SaveService == null)
            {
                LogIt.Error(this, "null SaveService");
            }

            // Collects the four possible removals into one Save call: a configuration listing
            // SuperFill and StarShower removes two items and saves once.
            bool saveDidChange = false;
			if(LevelConfigHasStartingBooster(BoosterType.MoreBubbles))
			{
				SaveService.playerData.boosterInventory.Remove(BoosterType.MoreBubbles, 1);
				saveDidChange = true;
			}
			
			if (LevelConfigHasStartingBooster(BoosterType.QueueExtend))
			{
				SaveService.playerData.boosterInventory.Remove(BoosterType.QueueExtend, 1);
				saveDidChange = true;
			}
			
			if (LevelConfigHasStartingBooster(BoosterType.SuperFill))
			{
				SaveService.playerData.boosterInventory.Remove(BoosterType.SuperFill, 1);
				saveDidChange = true;
			}
			
			if (LevelConfigHasStartingBooster(BoosterType.StarShower))
			{
				SaveService.playerData.boosterInventory.Remove(BoosterType.StarShower, 1);
				saveDidChange = true;
			}

			if (saveDidChange)
			{
				SaveService.Save(true);
			}

            Finish();
        }

        /// <summary>
        /// Reads the "startBoosters" set with a null default; a level without that entry is treated
        /// as having no starting boosters.
        /// </summary>
        private bool LevelConfigHasStartingBooster(BoosterType boosterType)
        {
            string propertyKey = "startBoosters";
			var startBoosters = BaseGameInitializer.GetLevelConfiguration<HashSet<BoosterType>>(propertyKey, null);
			if (startBoosters == null)
			{
				return false;
			}
			return startBoosters.Contains(boosterType);
        }

        /// <summary>
        /// Reads the singleton on every access.
        /// </summary>
        private LannodexSaveService SaveService
        {
            get { return LannodexSaveService.Instance; }
        }
    }
}
