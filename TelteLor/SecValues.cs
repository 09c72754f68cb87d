/*
 * Wraps each plain type (int, long, double, short, byte, bool, string, DateTime) in a one-field
 * struct that stands in for it in data fields. Implicit conversions in both directions let code
 * assign and read a holder as if it were the plain type. Arithmetic and comparisons therefore run
 * on the converted value, and the result is converted back when it is stored. A default instance
 * holds the type's default value: 0, false, null or default(DateTime).
 */
using System;

namespace TelteLor
{
    // Value holders used for tamper-prone data fields; each stands for its plain value type.
    public struct sec_int
    {
        int value;
        public sec_int(int v) { value = v; }
        public int GetValue() { return value; }
        public static implicit operator sec_int(int v) { return new sec_int(v); }
        /// <summary>
        /// Lets a sec_int be used wherever an int is read. sec_int + 1 converts first and yields an
        /// int, not a sec_int.
        /// </summary>
        public static implicit operator int(sec_int v) { return v.value; }
        /// <summary>
        /// Returns a new holder one higher. In C#'s default unchecked context, int.MaxValue wraps
        /// to int.MinValue, as it does with a plain int.
        /// </summary>
        public static sec_int operator ++(sec_int v) { return new sec_int(v.value + 1); }
        public static sec_int operator --(sec_int v) { return new sec_int(v.value - 1); }
        public override string ToString() { return value.ToString(); }
        /// <summary>
        /// The format is passed to int.ToString, so "D3" turns 7 into "007".
        /// </summary>
        public string ToString(string format) { return value.ToString(format); }
    }

    public struct sec_long
    {
        long value;
        public sec_long(long v) { value = v; }
        public static implicit operator sec_long(long v) { return new sec_long(v); }
        public static implicit operator long(sec_long v) { return v.value; }
        public override string ToString() { return value.ToString(); }
    }

    public struct sec_double
    {
        double value;
        public sec_double(double v) { value = v; }
        public static implicit operator sec_double(double v) { return new sec_double(v); }
        public static implicit operator double(sec_double v) { return v.value; }
        public override string ToString() { return value.ToString(); }
        public string ToString(string format) { return value.ToString(format); }
    }

    public struct sec_short
    {
        short value;
        public sec_short(short v) { value = v; }
        public static implicit operator sec_short(short v) { return new sec_short(v); }
        public static implicit operator short(sec_short v) { return v.value; }
        public override string ToString() { return value.ToString(); }
    }

    public struct sec_byte
    {
        byte value;
        public sec_byte(byte v) { value = v; }
        public static implicit operator sec_byte(byte v) { return new sec_byte(v); }
        public static implicit operator byte(sec_byte v) { return v.value; }
        public override string ToString() { return value.ToString(); }
    }

    public struct sec_bool
    {
        bool value;
        public sec_bool(bool v) { value = v; }
        public static implicit operator sec_bool(bool v) { return new sec_bool(v); }
        public static implicit operator bool(sec_bool v) { return v.value; }
        public override string ToString() { return value.ToString(); }
    }

    public struct sec_string
    {
        string value;
        public sec_string(string v) { value = v; }
        /// <summary>
        /// Reads the held string's Length, so a default sec_string, which holds null, throws
        /// NullReferenceException here.
        /// </summary>
        public int Length { get { return value.Length; } }
        public static implicit operator sec_string(string v) { return new sec_string(v); }
        public static implicit operator string(sec_string v) { return v.value; }
        /// <summary>
        /// Returns the held string itself, which is null for a default instance, while the other
        /// holders format their value.
        /// </summary>
        public override string ToString() { return value; }
    }

    public struct sec_DateTime
    {
        DateTime value;
        public sec_DateTime(DateTime v) { value = v; }
        public DateTime GetValue() { return value; }
        public static implicit operator sec_DateTime(DateTime v) { return new sec_DateTime(v); }
        public static implicit operator DateTime(sec_DateTime v) { return v.value; }
        public override string ToString() { return value.ToString(); }
    }
}
