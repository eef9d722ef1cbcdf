// Test helper: every test starts from an empty stand-in world with its own data folder; tests run one at a time.
using System;
using System.IO;
using QuameVio.Lannodex;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lannodex.Tests
{
    public abstract class World : IDisposable
    {
        protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "lannodex-test-" + Guid.NewGuid().ToString("N"));

        protected World()
        {
            Directory.CreateDirectory(DataFolder);
            Host.DataPath = DataFolder;
            Host.Reset();
        }

        /// <summary>Boots as the start does. A phone boots once per process: after a reset, the popup service's static
        /// Instance (an interface, so no Unity null rule) is forgotten and Facebook initialized again, as in a new process.</summary>
        protected static void BootGame()
        {
            typeof(QuameVio.Popups.NewPopupService).GetProperty("Instance").GetSetMethod(true).Invoke(null, new object[] { null });
            FbService.instance.InitService();
            Lannodex.Start.Program.Settings();
            Lannodex.Start.Program.Boot();
        }

        public void Dispose()
        {
            Host.Reset();
            Directory.Delete(DataFolder, true);
        }
    }
}
