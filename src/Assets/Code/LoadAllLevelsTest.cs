/*
 * Debug helper that survives scene loads and, on Ctrl+Shift+F8, walks through every level file in
 * the level data folder. For each file it loads the level into the scene's level editor, starts a
 * test play, waits, then reloads the "LannodexLevelEditor" scene before moving to the next file.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class LoadAllLevelsTest : MonoBehaviour
{
	void Awake()
	{
		DontDestroyOnLoad(gameObject);
	}

	void Update()
	{
		var shouldTest = InputHelper.Ctrl && InputHelper.Shift && Input.GetKeyDown(KeyCode.F8);
		if (shouldTest)
		{
			// Nothing prevents a second press from starting another routine alongside a running
			// one.
			StartCoroutine(LoadAllLevelsTestRoutine());
		}	
	}

	private IEnumerator LoadAllLevelsTestRoutine()
	{
		LogIt.Garth(this, "Starting LoadAllLevelsTestRoutine");
		// The loader's DataPath is appended directly to Application.dataPath, so it must supply
		// its own leading separator.
		var pathToLevelDataFolder = Application.dataPath + QuameVio.BubbleShooter.LevelLoader.Instance.DataPath;
		var filePaths = Directory.GetFiles(pathToLevelDataFolder);
		foreach (var filePath in filePaths)
		{
			var levelEditorToTest = FindObjectOfType<QuameVio.BubbleShooter.LevelEditor.LevelEditor>();
			// Skips files without the loader's extension and any whose path contains "maxLevel".
			if (filePath.EndsWith(QuameVio.BubbleShooter.LevelLoader.Instance.FileExtension) && !filePath.Contains("maxLevel"))
			{
				LogIt.Garth(this, "Loading " + filePath);
				levelEditorToTest.Load(filePath);

				// Waits five frames after loading before starting the test.
				yield return null;
				yield return null;
				yield return null;
				yield return null;
				yield return null;
			}
			else
			{
				continue;
			}

			LogIt.Garth(this, "Testing.");
			levelEditorToTest = FindObjectOfType<QuameVio.BubbleShooter.LevelEditor.LevelEditor>();
			levelEditorToTest.Test();
			yield return null;
			yield return null;
			yield return null;
			yield return null;
			yield return null;


			// Gives the test play five seconds before returning to the editor scene.
			yield return new WaitForSeconds(5); 
			LogIt.Garth(this, "Returning to LevelEditor.");
			QuameVio.BubbleShooter.LoadingScreen.LoadLevel("LannodexLevelEditor");
			yield return null;
			yield return null;
			yield return null;
			yield return null;
			yield return null;

			// Waits after the scene load so the next iteration finds the level editor in the new
			// scene.
			yield return new WaitForSeconds(5);
		}
	}
}
