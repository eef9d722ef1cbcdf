// The floating score text shown where bubbles pop.
namespace QuameVio.BubbleShooter
{
    public interface IScoreTextEffect
    {
    }
}
