// The scene and prefab builders: what the Unity Editor's scenes and prefabs would hold. Each registers with
// StandIn.Host; a scene with no builder loads empty. One file per scene; popups register with Popups.
namespace Lannodex.Start
{
    public static class Builders
    {
        public static void RegisterAll()
        {
            Popups.RegisterService();
            TitleScene.Register();
            GameplayScene.Register();
            GameplayTestGame.Register();
            CollectionScene.Register();
            ServicesPopups.Register();
            LevelEditorScene.Register();
            MiniMapScene.Register();
            ToolScenes.Register();
            DebugTools.Register();
            FtuePopups.Register();
        }
    }
}
