using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Something that writes its state to a dictionary (the level's bubbleData) and reads it back.
    /// </summary>
    public interface ISaveable
    {
        Dictionary<string, object> GetSaveData();
        void Load(Dictionary<string, object> saveData);
    }
}
