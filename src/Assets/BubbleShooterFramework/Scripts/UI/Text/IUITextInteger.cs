// A text that shows an integer amount.
namespace QuameVio.BubbleShooter {
	public interface IUITextInteger {
	}
}
