// The "GameplayScene" builders (see Builders).
namespace Lannodex.Start
{
    public static class GameplayScene
    {
        public static void Register()
        {
        }
    }
}
