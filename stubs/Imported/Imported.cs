// Stand-in for namespaces the game imports with `using` but takes no type from (LitJson, TMPro, I2.Loc, InControl, Trello,
// STP.Logging): one internal placeholder per namespace so the directive compiles.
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
