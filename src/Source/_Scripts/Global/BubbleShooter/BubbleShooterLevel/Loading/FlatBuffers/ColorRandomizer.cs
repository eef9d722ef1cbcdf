// FlatBuffers struct ColorRandomizer { randomType:short; randomMethod:short; blue:float; red:float; green:float;
// yellow:float; purple:float; teal:float; } in the form flatc generates for C#.
using global::Google.FlatBuffers;

namespace FlatBuffers
{
    public struct ColorRandomizer : IFlatbufferObject
    {
        /// <summary>
        /// Holds the position of the struct's first byte in the buffer, and every getter below
        /// reads at a fixed distance from that position.
        /// </summary>
        private Struct __p;
        public ByteBuffer ByteBuffer { get { return __p.bb; } }
        public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
        public ColorRandomizer __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        /// <summary>
        /// The layout is two shorts at bytes 0 and 2, then six 4-byte floats at bytes 4 to 24, for
        /// 28 bytes in all.
        /// </summary>
        public short RandomType { get { return __p.bb.GetShort(__p.bb_pos + 0); } }
        public short RandomMethod { get { return __p.bb.GetShort(__p.bb_pos + 2); } }
        public float Blue { get { return __p.bb.GetFloat(__p.bb_pos + 4); } }
        public float Red { get { return __p.bb.GetFloat(__p.bb_pos + 8); } }
        public float Green { get { return __p.bb.GetFloat(__p.bb_pos + 12); } }
        public float Yellow { get { return __p.bb.GetFloat(__p.bb_pos + 16); } }
        public float Purple { get { return __p.bb.GetFloat(__p.bb_pos + 20); } }
        public float Teal { get { return __p.bb.GetFloat(__p.bb_pos + 24); } }

        public static Offset<FlatBuffers.ColorRandomizer> CreateColorRandomizer(FlatBufferBuilder builder, short RandomType, short RandomMethod, float Blue, float Red, float Green, float Yellow, float Purple, float Teal)
        {
            // Prep aligns to 4 and reserves all 28 bytes. The builder writes toward lower
            // addresses, so Teal goes in first and RandomType last, which leaves RandomType at
            // byte 0 and Teal at byte 24, as the getters read them.
            builder.Prep(4, 28);
            builder.PutFloat(Teal);
            builder.PutFloat(Purple);
            builder.PutFloat(Yellow);
            builder.PutFloat(Green);
            builder.PutFloat(Red);
            builder.PutFloat(Blue);
            builder.PutShort(RandomMethod);
            builder.PutShort(RandomType);
            // The returned offset marks where this struct starts in the buffer being built.
            return new Offset<FlatBuffers.ColorRandomizer>(builder.Offset);
        }
    }
}
