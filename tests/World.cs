// Test helper: every test starts from an empty stand-in world with its own data folder; tests run one at a time.
using System;
using System.IO;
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

        public void Dispose()
        {
            Host.Reset();
            Directory.Delete(DataFolder, true);
        }
    }
}
