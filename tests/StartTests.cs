using System.IO;
using Lannodex.Start;
using Xunit;

namespace Lannodex.Tests
{
    public class StartTests : World
    {
        [Fact]
        public void StartRunsFramesAndAnswersScreenAndQuit()
        {
            BootGame();
            var output = new StringWriter();
            float before = UnityEngine.Time.time;
            Assert.True(Commands.Run("wait 1", output));
            Assert.True(UnityEngine.Time.time - before >= 1f);
            new UnityEngine.GameObject("Shown").AddComponent<UnityEngine.UI.Text>().text = "hello";
            Assert.True(Commands.Run("screen", output));
            Assert.Contains("Shown \"hello\"", output.ToString());
            Assert.False(Commands.Run("quit", output));
        }
    }
}
