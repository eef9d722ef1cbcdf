// The template's and tools' scenes (start/ToolScenes.cs): the one job that rests on more than its own scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lannodex.Start;
using QuameVio.BubbleShooter;
using StandIn;
using UnityEngine.SceneManagement;
using Xunit;

namespace Lannodex.Tests
{
    public class ToolsTests : World
    {
        /// <summary>LoadAllLevelsTest (its own scene, kept across loads) lists the level files where the Unity project kept
        /// them, loads the first into the level editor on Ctrl+Shift+F8, test-plays it, returns to the editor and loads the next.</summary>
        [Fact]
        public void LoadAllLevelsTestLoadsTestPlaysAndReturnsForEachLevelFile()
        {
            // The level files are read from the project's path under the build output, and at
            // least one must exist.
            string folder = Path.Combine(AppContext.BaseDirectory, "Assets", "Lannodex", "Resources", "LevelData");
            string[] files = Directory.GetFiles(folder, "*.bytes");
            Assert.NotEmpty(files);
            var log = new List<string>();
            Host.Log += log.Add;
            var output = new StringWriter();
            try
            {
                BootGame();
                // The loader scene is loaded first and kept; then the editor loads, and the wait
                // lets it come up before the shortcut.
                foreach (string line in new[] { "scene LoadAllLevelsTest", "scene LannodexLevelEditor", "wait 2", "key LeftControl LeftShift F8" })
                    Commands.Run(line, output);
                Assert.Contains(log, l => l.Contains("LoadAllLevelsTest: Loading " + files[0]));
                Assert.True(Host.RunUntil(() => log.Any(l => l.Contains("Returning to LevelEditor")), 20f));
                Assert.Equal("LannodexGameplay", SceneManager.GetActiveScene().name);
                Assert.Equal(Path.GetFileNameWithoutExtension(files[0]), BaseGameInitializer.GetLevelConfiguration<string>("levelFileName"));
                // A second load is only awaited when there is a second file; either way the editor
                // must be active again.
                if (files.Length > 1)
                    Assert.True(Host.RunUntil(() => log.Any(l => l.Contains("LoadAllLevelsTest: Loading " + files[1])), 20f));
                Assert.Equal("LannodexLevelEditor", SceneManager.GetActiveScene().name);
            }
            finally
            {
                Host.Log -= log.Add;
                // isTesting lives in the static level configuration; clearing it keeps the next
                // test from starting in test play.
                BaseGameInitializer.SetLevelConfiguration("isTesting", false);
                // the editor's Save deletes each file before the loader's Editor-only write: the build's copies come back
                foreach (string file in files.Where(f => !File.Exists(f)))
                    File.Copy(Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", "LevelData", Path.GetFileName(file)), file);
            }
        }
    }
}
