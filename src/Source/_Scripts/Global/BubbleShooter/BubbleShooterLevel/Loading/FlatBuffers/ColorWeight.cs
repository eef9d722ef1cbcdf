// FlatBuffers struct ColorWeight { color:short; weight:float; } in the form flatc generates for C#.
using global::Google.FlatBuffers;

namespace FlatBuffers
{
    public struct ColorWeight : IFlatbufferObject
    {
        private Struct __p;
        public ByteBuffer ByteBuffer { get { return __p.bb; } }
        public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
        public ColorWeight __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        public short Color { get { return __p.bb.GetShort(__p.bb_pos + 0); } }
        /// <summary>
        /// Weight sits at byte 4, not 2, because a float is 4-aligned: two padding bytes follow
        /// Color, which makes the struct 8 bytes.
        /// </summary>
        public float Weight { get { return __p.bb.GetFloat(__p.bb_pos + 4); } }

        public static Offset<FlatBuffers.ColorWeight> CreateColorWeight(FlatBufferBuilder builder, short Color, float Weight)
        {
            // Written backwards: Weight first, then the 2 pad bytes, then Color, so Color lands at
            // byte 0.
            builder.Prep(4, 8);
            builder.PutFloat(Weight);
            builder.Pad(2);
            builder.PutShort(Color);
            return new Offset<FlatBuffers.ColorWeight>(builder.Offset);
        }
    }
}
