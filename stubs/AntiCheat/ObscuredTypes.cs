// Stand-in for Anti-Cheat Toolkit's obscured types (CodeStage.AntiCheat.ObscuredTypes): plain value
// wrappers with the implicit conversions the game uses; nothing is hidden in memory. Not the toolkit.
using System;
namespace CodeStage.AntiCheat.ObscuredTypes
{
    /// <summary>
    /// This stub holds the int as is, unlike Anti-Cheat Toolkit, which keeps the value encrypted in
    /// memory with a key and decrypts it on every read.
    /// </summary>
    [Serializable]
    public struct ObscuredInt : IEquatable<ObscuredInt>
    {
        readonly int value;
        ObscuredInt(int value) { this.value = value; }
        public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
        public static implicit operator int(ObscuredInt value) { return value.value; }
        public static ObscuredInt operator ++(ObscuredInt v) { return new ObscuredInt((int)(v.value + 1)); }
        public static ObscuredInt operator --(ObscuredInt v) { return new ObscuredInt((int)(v.value - 1)); }
        public bool Equals(ObscuredInt other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredInt o && Equals(o); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(); }
        public string ToString(string format) { return value.ToString(format); }
    }
    /// <summary>
    /// The value is stored plainly here, whereas the toolkit encrypts it.
    /// </summary>
    [Serializable]
    public struct ObscuredUInt : IEquatable<ObscuredUInt>
    {
        readonly uint value;
        ObscuredUInt(uint value) { this.value = value; }
        public static implicit operator ObscuredUInt(uint value) { return new ObscuredUInt(value); }
        public static implicit operator uint(ObscuredUInt value) { return value.value; }
        public static ObscuredUInt operator ++(ObscuredUInt v) { return new ObscuredUInt((uint)(v.value + 1)); }
        public static ObscuredUInt operator --(ObscuredUInt v) { return new ObscuredUInt((uint)(v.value - 1)); }
        public bool Equals(ObscuredUInt other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredUInt o && Equals(o); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(); }
        public string ToString(string format) { return value.ToString(format); }
    }
    /// <summary>
    /// The long is kept plainly here, whereas the toolkit keeps it encrypted.
    /// </summary>
    [Serializable]
    public struct ObscuredLong : IEquatable<ObscuredLong>
    {
        readonly long value;
        ObscuredLong(long value) { this.value = value; }
        public static implicit operator ObscuredLong(long value) { return new ObscuredLong(value); }
        public static implicit operator long(ObscuredLong value) { return value.value; }
        public static ObscuredLong operator ++(ObscuredLong v) { return new ObscuredLong((long)(v.value + 1)); }
        public static ObscuredLong operator --(ObscuredLong v) { return new ObscuredLong((long)(v.value - 1)); }
        public bool Equals(ObscuredLong other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredLong o && Equals(o); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(); }
        public string ToString(string format) { return value.ToString(format); }
    }
    /// <summary>
    /// The value is unencrypted in this stub, unlike in the toolkit.
    /// </summary>
    [Serializable]
    public struct ObscuredULong : IEquatable<ObscuredULong>
    {
        readonly ulong value;
        ObscuredULong(ulong value) { this.value = value; }
        public static implicit operator ObscuredULong(ulong value) { return new ObscuredULong(value); }
        public static implicit operator ulong(ObscuredULong value) { return value.value; }
        public static ObscuredULong operator ++(ObscuredULong v) { return new ObscuredULong((ulong)(v.value + 1)); }
        public static ObscuredULong operator --(ObscuredULong v) { return new ObscuredULong((ulong)(v.value - 1)); }
        public bool Equals(ObscuredULong other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredULong o && Equals(o); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(); }
        public string ToString(string format) { return value.ToString(format); }
    }
    /// <summary>
    /// The float is held as is here, whereas the toolkit stores it encrypted.
    /// </summary>
    [Serializable]
    public struct ObscuredFloat : IEquatable<ObscuredFloat>
    {
        readonly float value;
        ObscuredFloat(float value) { this.value = value; }
        public static implicit operator ObscuredFloat(float value) { return new ObscuredFloat(value); }
        public static implicit operator float(ObscuredFloat value) { return value.value; }
        public static ObscuredFloat operator ++(ObscuredFloat v) { return new ObscuredFloat((float)(v.value + 1)); }
        public static ObscuredFloat operator --(ObscuredFloat v) { return new ObscuredFloat((float)(v.value - 1)); }
        public bool Equals(ObscuredFloat other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredFloat o && Equals(o); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(); }
        public string ToString(string format) { return value.ToString(format); }
    }
    /// <summary>
    /// The value is kept plainly here, whereas the toolkit encrypts it.
    /// </summary>
    [Serializable]
    public struct ObscuredDouble : IEquatable<ObscuredDouble>
    {
        readonly double value;
        ObscuredDouble(double value) { this.value = value; }
        public static implicit operator ObscuredDouble(double value) { return new ObscuredDouble(value); }
        public static implicit operator double(ObscuredDouble value) { return value.value; }
        public static ObscuredDouble operator ++(ObscuredDouble v) { return new ObscuredDouble((double)(v.value + 1)); }
        public static ObscuredDouble operator --(ObscuredDouble v) { return new ObscuredDouble((double)(v.value - 1)); }
        public bool Equals(ObscuredDouble other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredDouble o && Equals(o); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(); }
        public string ToString(string format) { return value.ToString(format); }
    }
    /// <summary>
    /// The decimal is stored unencrypted here, unlike in the toolkit.
    /// </summary>
    [Serializable]
    public struct ObscuredDecimal : IEquatable<ObscuredDecimal>
    {
        readonly decimal value;
        ObscuredDecimal(decimal value) { this.value = value; }
        public static implicit operator ObscuredDecimal(decimal value) { return new ObscuredDecimal(value); }
        public static implicit operator decimal(ObscuredDecimal value) { return value.value; }
        public static ObscuredDecimal operator ++(ObscuredDecimal v) { return new ObscuredDecimal((decimal)(v.value + 1)); }
        public static ObscuredDecimal operator --(ObscuredDecimal v) { return new ObscuredDecimal((decimal)(v.value - 1)); }
        public bool Equals(ObscuredDecimal other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredDecimal o && Equals(o); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(); }
        public string ToString(string format) { return value.ToString(format); }
    }
    /// <summary>
    /// The flag is stored plainly here, whereas the toolkit encrypts it.
    /// </summary>
    [Serializable]
    public struct ObscuredBool : IEquatable<ObscuredBool>
    {
        readonly bool value;
        ObscuredBool(bool value) { this.value = value; }
        public static implicit operator ObscuredBool(bool value) { return new ObscuredBool(value); }
        public static implicit operator bool(ObscuredBool value) { return value.value; }
        public bool Equals(ObscuredBool other) { return value.Equals(other.value); }
        public override bool Equals(object obj) { return obj is ObscuredBool o && Equals(o); }
        public override int GetHashCode() { return value.GetHashCode(); }
        public override string ToString() { return value.ToString(); }
    }
    /// <summary>
    /// The string is kept plainly here, whereas the toolkit keeps its characters encrypted.
    /// </summary>
    [Serializable]
    public sealed class ObscuredString : IEquatable<ObscuredString>
    {
        readonly string value;
        ObscuredString(string value) { this.value = value; }
        public static implicit operator ObscuredString(string value) { return new ObscuredString(value); }
        public static implicit operator string(ObscuredString value) { return value == null ? null : value.value; }
        public bool Equals(ObscuredString other) { return other != null && value == other.value; }
        public override bool Equals(object obj) { return obj is ObscuredString o && Equals(o); }
        public override int GetHashCode() { return value == null ? 0 : value.GetHashCode(); }
        public override string ToString() { return value; }
    }
}
