/*
 * Wraps the save service's callback-based player data sync as a Unity coroutine yield instruction.
 * Constructing it starts the sync, and a coroutine yielding it resumes once the callback sets
 * isDone and records the result.
 */
namespace QuameVio.Lannodex
{
    using UnityEngine;

    public class SyncPlayerDataYieldable : CustomYieldInstruction
    {
        public SyncPlayerDataYieldable(LannodexSaveService saveService)
        {
            saveService.SyncPlayerData(isSuccessful =>
            {
                this.isSuccessful = isSuccessful;
                this.isDone = true;
            });
        }

        public bool isDone { get; private set; }

        public bool isSuccessful { get; private set; }

        public override bool keepWaiting
        {
            get
            {
                return !this.isDone;
            }
        }
    }
}
