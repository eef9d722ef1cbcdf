/*
 * Points FullInspector's root directory setting at its copy bundled under the framework's
 * ThirdParty folder.
 */
using FullInspector;

public class UpdateFullInspectorRootDirectory : fiSettingsProcessor {
	public void Process() {
		fiSettings.RootDirectory = "Assets/BubbleShooterFramework/ThirdParty/FullInspector2/";
	}
}
