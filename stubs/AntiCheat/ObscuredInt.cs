// Stand-in for Code Stage Anti-Cheat Toolkit's ObscuredInt (CodeStage.AntiCheat.ObscuredTypes): an int kept as is
// (no memory obfuscation), converting to and from int both ways so arithmetic and comparisons work as on an int.
namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt
    {
        readonly int m_value;

        ObscuredInt(int value) { m_value = value; }

        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }

        public static implicit operator int(ObscuredInt value) { return value.m_value; }
    }
}
