// A snapshot of a board: its bubbles as saved data and the colour randomizers they use.
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
	public class BoardMemento
	{
		public List<BubbleTypeBubbleDataPair> Bubbles { get; set; }

		public Dictionary<RandomType, ColorRandomizer> ColorRandomizers { get; set; }
	}
}
