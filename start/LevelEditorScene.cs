// The "LevelEditorScene" builders (see Builders).
namespace Lannodex.Start
{
    public static class LevelEditorScene
    {
        public static void Register()
        {
        }
    }
}
