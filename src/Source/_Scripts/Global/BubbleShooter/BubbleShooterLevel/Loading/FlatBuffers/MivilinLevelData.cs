// FlatBuffers table MivilinLevelData { superType:string; superColor:string; superBubblesRequired:short;
// freezeBallsRequired:short; location:string; bossCounterAttacks:[BossCounterAttack]; } in the form flatc generates for C#.
using global::Google.FlatBuffers;

namespace FlatBuffers
{
    public struct MivilinLevelData : IFlatbufferObject
    {
        private Table __p;
        public ByteBuffer ByteBuffer { get { return __p.bb; } }
        public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
        public MivilinLevelData __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

        /// <summary>
        /// Slots 4 to 14 are field indices 0 to 5. Absent strings come back null and absent shorts
        /// come back 0.
        /// </summary>
        public string SuperType { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
        public string SuperColor { get { int o = __p.__offset(6); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
        public short SuperBubblesRequired { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
        public short FreezeBallsRequired { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetShort(o + __p.bb_pos) : (short)0; } }
        public string Location { get { int o = __p.__offset(12); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
        /// <summary>
        /// BossCounterAttack structs are 26 bytes each, stored inline in a 2-aligned vector, so
        /// element j starts j * 26 bytes in.
        /// </summary>
        public FlatBuffers.BossCounterAttack? BossCounterAttacks(int j) { int o = __p.__offset(14); return o != 0 ? (FlatBuffers.BossCounterAttack?)(new FlatBuffers.BossCounterAttack()).__assign(__p.__vector(o) + j * 26, __p.bb) : null; }
        public int BossCounterAttacksLength { get { int o = __p.__offset(14); return o != 0 ? __p.__vector_len(o) : 0; } }

        /// <summary>
        /// One-call builder: the string and vector offsets must be made before this call. Leaving
        /// one at its default offset 0 makes AddOffset skip that field, so it reads back as null,
        /// or as a Length of 0 for the vector.
        /// </summary>
        public static Offset<FlatBuffers.MivilinLevelData> CreateMivilinLevelData(FlatBufferBuilder builder,
            StringOffset superTypeOffset = default(StringOffset),
            StringOffset superColorOffset = default(StringOffset),
            short superBubblesRequired = 0,
            short freezeBallsRequired = 0,
            StringOffset locationOffset = default(StringOffset),
            VectorOffset bossCounterAttacksOffset = default(VectorOffset))
        {
            builder.StartTable(6);
            // Fields go in largest first, the 4-byte offsets before the 2-byte shorts, which packs
            // the table tightly. The order of the calls does not change which slot each value
            // lands in.
            MivilinLevelData.AddBossCounterAttacks(builder, bossCounterAttacksOffset);
            MivilinLevelData.AddLocation(builder, locationOffset);
            MivilinLevelData.AddSuperColor(builder, superColorOffset);
            MivilinLevelData.AddSuperType(builder, superTypeOffset);
            MivilinLevelData.AddFreezeBallsRequired(builder, freezeBallsRequired);
            MivilinLevelData.AddSuperBubblesRequired(builder, superBubblesRequired);
            return MivilinLevelData.EndMivilinLevelData(builder);
        }

        /// <summary>
        /// Field-by-field alternative to CreateMivilinLevelData: call the Add methods you need,
        /// then EndMivilinLevelData.
        /// </summary>
        public static void StartMivilinLevelData(FlatBufferBuilder builder) { builder.StartTable(6); }
        public static void AddSuperType(FlatBufferBuilder builder, StringOffset superTypeOffset) { builder.AddOffset(0, superTypeOffset.Value, 0); }
        public static void AddSuperColor(FlatBufferBuilder builder, StringOffset superColorOffset) { builder.AddOffset(1, superColorOffset.Value, 0); }
        public static void AddSuperBubblesRequired(FlatBufferBuilder builder, short superBubblesRequired) { builder.AddShort(2, superBubblesRequired, 0); }
        public static void AddFreezeBallsRequired(FlatBufferBuilder builder, short freezeBallsRequired) { builder.AddShort(3, freezeBallsRequired, 0); }
        public static void AddLocation(FlatBufferBuilder builder, StringOffset locationOffset) { builder.AddOffset(4, locationOffset.Value, 0); }
        public static void AddBossCounterAttacks(FlatBufferBuilder builder, VectorOffset bossCounterAttacksOffset) { builder.AddOffset(5, bossCounterAttacksOffset.Value, 0); }
        /// <summary>
        /// Elements are 26 bytes and 2-aligned. Add them last first, then call builder.EndVector,
        /// and only after that start the table that refers to the vector.
        /// </summary>
        public static void StartBossCounterAttacksVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(26, numElems, 2); }
        public static Offset<FlatBuffers.MivilinLevelData> EndMivilinLevelData(FlatBufferBuilder builder)
        {
            int o = builder.EndTable();
            return new Offset<FlatBuffers.MivilinLevelData>(o);
        }
    }
}
