// The level's score meter.
namespace QuameVio.BubbleShooter {
	public interface IScoreMeter {
	}
}
