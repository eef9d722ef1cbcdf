// Stand-in for namespaces the game imports with `using` but takes no type from (LitJson, TMPro, I2.Loc, InControl, Trello,
// STP.Logging, and the studio's own frameworks that this game leaves out): one internal placeholder per namespace so the
// directive compiles.
namespace LitJson
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace TMPro
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace I2.Loc
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace InControl
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Trello
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace STP.Logging
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.Core
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.Services
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.Music
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.Utils
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.Platforms
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.Commerce
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.AssetBundleManagement
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.BubbleShooter.UI
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.Lannodex.CoreFramework
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.Frameworks.Audio
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.Frameworks.Events
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.Frameworks.Analytics
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.Frameworks.Extensions
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.Frameworks.Environment
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.Frameworks.ConcreteMonoBehaviours
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.Frameworks.BubbleShooter
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.Frameworks.AssetBundleLoader
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Lannodex.Utils
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace BubbleShooter
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace AssetBundles
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace DataSerializers
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Eccentric
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace Functunatic
{
    internal static class NamespacePlaceholder
    {
    }
}

namespace QuameVio.Game
{
    internal static class NamespacePlaceholder
    {
    }
}
