using System;

// One boss counter attack of a level (LannodexData.BossCounterAttacks), as the level editor sets it.
[Serializable]
public struct CounterAttackSetting
{
    public bool enabled;
    public short healthPercent;
    public short coverPercent;
    public short redWeight;
    public short blueWeight;
    public short yellowWeight;
    public short greenWeight;
    public short tealWeight;
    public short purpleWeight;
    public short stoneWeight;
    public short chompyWeight;
    public short dragonFlyWeight;
    public short numberOfAttacks;
}
