// The "TitleScene" builders (see Builders).
namespace Lannodex.Start
{
    public static class TitleScene
    {
        public static void Register()
        {
        }
    }
}
