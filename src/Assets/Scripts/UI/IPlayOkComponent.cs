// A component that can hold back the Play button (e.g. while something else must finish first).
namespace QuameVio.Lannodex
{
    public interface IPlayOkComponent
    {
        bool IsPlayOk();
    }
}
