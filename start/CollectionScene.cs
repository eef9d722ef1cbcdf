// The "CollectionScene" builders (see Builders).
namespace Lannodex.Start
{
    public static class CollectionScene
    {
        public static void Register()
        {
        }
    }
}
