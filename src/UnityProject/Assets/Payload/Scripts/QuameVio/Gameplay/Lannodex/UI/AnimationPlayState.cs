// The state a pane item's animator shows (its lock integer): locked, playing the unlock animation, or unlocked.
namespace QuameVio.Lannodex
{
    public enum AnimationPlayState
    {
        LOCKED = 0,
        PLAYANIMATION = 1,
        STORED = 2
    }
}
