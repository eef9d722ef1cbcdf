using System;

namespace QuameVio.BubbleShooter
{
    // The change notifications a level's data raises (the level editor's fields follow them).
    public interface ILevelDataEvents
    {
        event Action<int> BubbleCountChangedEvent;
        event Action<int> StarScore1ChangedEvent;
        event Action<int> StarScore2ChangedEvent;
        event Action<int> StarScore3ChangedEvent;
    }
}
