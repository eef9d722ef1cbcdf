// FlatBuffers struct BossCounterAttack { enabled:bool; healthPercent:short; coverPercent:short; redWeight:short;
// blueWeight:short; yellowWeight:short; greenWeight:short; tealWeight:short; purpleWeight:short; stoneWeight:short;
// chompyWeight:short; dragonFlyWeight:short; numberOfAttacks:short; } in the form flatc generates for C#.
using global::Google.FlatBuffers;

namespace FlatBuffers
{
    /// <summary>
    /// This is a fixed 26-byte struct read in place from a ByteBuffer. __init stores the buffer and
    /// the start position, and each getter reads at a fixed offset from that start.
    /// </summary>
    public struct BossCounterAttack : IFlatbufferObject
    {
        private Struct __p;
        public ByteBuffer ByteBuffer { get { return __p.bb; } }
        public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
        public BossCounterAttack __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        /// <summary>
        /// Enabled is the byte at offset 0, and any nonzero value means true. Offset 1 is padding,
        /// so the shorts start at 2 and step by 2, with NumberOfAttacks occupying bytes 24 and 25.
        /// </summary>
        public bool Enabled { get { return 0 != __p.bb.Get(__p.bb_pos + 0); } }
        public short HealthPercent { get { return __p.bb.GetShort(__p.bb_pos + 2); } }
        public short CoverPercent { get { return __p.bb.GetShort(__p.bb_pos + 4); } }
        public short RedWeight { get { return __p.bb.GetShort(__p.bb_pos + 6); } }
        public short BlueWeight { get { return __p.bb.GetShort(__p.bb_pos + 8); } }
        public short YellowWeight { get { return __p.bb.GetShort(__p.bb_pos + 10); } }
        public short GreenWeight { get { return __p.bb.GetShort(__p.bb_pos + 12); } }
        public short TealWeight { get { return __p.bb.GetShort(__p.bb_pos + 14); } }
        public short PurpleWeight { get { return __p.bb.GetShort(__p.bb_pos + 16); } }
        public short StoneWeight { get { return __p.bb.GetShort(__p.bb_pos + 18); } }
        public short ChompyWeight { get { return __p.bb.GetShort(__p.bb_pos + 20); } }
        public short DragonFlyWeight { get { return __p.bb.GetShort(__p.bb_pos + 22); } }
        public short NumberOfAttacks { get { return __p.bb.GetShort(__p.bb_pos + 24); } }

        public static Offset<FlatBuffers.BossCounterAttack> CreateBossCounterAttack(FlatBufferBuilder builder, bool Enabled, short HealthPercent, short CoverPercent, short RedWeight, short BlueWeight, short YellowWeight, short GreenWeight, short TealWeight, short PurpleWeight, short StoneWeight, short ChompyWeight, short DragonFlyWeight, short NumberOfAttacks)
        {
            // Prep aligns to 2 bytes and reserves 26. The builder writes backwards, so the fields
            // go in last to first: NumberOfAttacks lands at offset 24 and Enabled, written last,
            // lands at 0.
            builder.Prep(2, 26);
            builder.PutShort(NumberOfAttacks);
            builder.PutShort(DragonFlyWeight);
            builder.PutShort(ChompyWeight);
            builder.PutShort(StoneWeight);
            builder.PutShort(PurpleWeight);
            builder.PutShort(TealWeight);
            builder.PutShort(GreenWeight);
            builder.PutShort(YellowWeight);
            builder.PutShort(BlueWeight);
            builder.PutShort(RedWeight);
            builder.PutShort(CoverPercent);
            builder.PutShort(HealthPercent);
            // A single pad byte between Enabled and HealthPercent keeps every short 2-byte
            // aligned. The order of these writes must remain the exact reverse of the getter
            // offsets.
            builder.Pad(1);
            builder.PutBool(Enabled);
            // builder.Offset is now the position just written, which is where Enabled sits, the
            // start of the struct.
            return new Offset<FlatBuffers.BossCounterAttack>(builder.Offset);
        }
    }
}
