// An animation that plays once and reports when it starts.
using System;

namespace QuameVio.BubbleShooter {
	public interface IOneShotAnimation {
		event Action<IOneShotAnimation> StartEvent;
	}
}
