// Named only by IMinimapModel's alias `MinimapSceneMap`; no member of it is used.
namespace MinimapSceneLocationMap
{
    public class Map
    {
    }
}
