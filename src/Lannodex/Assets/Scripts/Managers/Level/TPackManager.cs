// Texture packs loaded for a scene, released by the loading screen between scenes.
// Nothing in this code loads a texture pack through it, so there is nothing to release.
namespace QuameVio.ServerService
{
    public static class TPackManager
    {
        public static void clear()
        {
        }
    }
}
