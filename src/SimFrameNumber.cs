/*
 * Wraps a uint frame counter so frames compare, step and serialise as plain unsigned numbers.
 * uint.MaxValue is reserved as Infinity and orders above every other frame, while 0 is shared by
 * _0, Zero and None. Arithmetic casts back to uint and, in the default unchecked context, wraps
 * rather than failing; only IsNextTo and ToString treat Infinity specially, and AssertNotInfinity
 * lets a caller check before stepping.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Utility;
using Carbon.Core.IO.Streams;

namespace Carbon.Simulation
{
    /// <summary>
    /// Number of a simulation frame. Frame 0 means no frame yet; Infinity stands above every real
    /// frame. Frames compare, add and serialise as their absolute value.
    /// </summary>
    public struct SimFrameNumber : IEquatable<SimFrameNumber>, IComparable<SimFrameNumber>
    {
        public static readonly SimFrameNumber _0 = new SimFrameNumber(0);
        public static readonly SimFrameNumber _1 = new SimFrameNumber(1);
        /// <summary>
        /// Zero and None both hold 0, so a frame equal to None also equals Zero.
        /// </summary>
        public static readonly SimFrameNumber Zero = _0;
        public static readonly SimFrameNumber None = _0;
        public static readonly SimFrameNumber Infinity = new SimFrameNumber(uint.MaxValue);

        public uint Value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SimFrameNumber(uint value)
        {
            Value = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SimFrameNumber(SimFrameNumber other)
        {
            Value = other.Value;
        }

        public uint Absolute { [MethodImpl(MethodImplOptions.NoInlining)] get { return Value; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SimFrameNumber FromAbsolute(uint absolute) => new SimFrameNumber(absolute);

        /// <summary>True when this frame directly follows the other one.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsNextTo(SimFrameNumber other) => other.Value != uint.MaxValue && Value == other.Value + 1;

        /// <summary>This frame, but no later than the given one.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SimFrameNumber Clamp(SimFrameNumber max) => this > max ? max : this;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SimFrameNumber Clamp(SimFrameNumber value, SimFrameNumber min, SimFrameNumber max) => value < min ? min : (value > max ? max : value);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SimFrameNumber AssertNotInfinity(string message)
        {
            AssertUtility.Assert(this != Infinity, message);
            // Returns this frame so the check can sit inside an expression.
            return this;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Write(BinaryStreamWriter writer) => writer.WriteUInt32(Value);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Serialize(BinaryStreamWriter writer) => Write(writer);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(BinaryStreamReader reader) => Value = reader.ReadUInt32();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SimFrameNumber Deserialize(BinaryStreamReader reader) => new SimFrameNumber(reader.ReadUInt32());

        /// <summary>
        /// The int is added as a long and cast back, so frame 2 + (-3) is -1, which wraps to
        /// uint.MaxValue and becomes Infinity.
        /// </summary>
        public static SimFrameNumber operator +(SimFrameNumber frame, int count) => new SimFrameNumber((uint)(frame.Value + count));
        /// <summary>
        /// Subtracting past 0 wraps the same way: frame 1 - 2 gives Infinity.
        /// </summary>
        public static SimFrameNumber operator -(SimFrameNumber frame, int count) => new SimFrameNumber((uint)(frame.Value - count));
        public bool IsInfinite => Value == uint.MaxValue;
        /// <summary>
        /// Changes this value in place; on Infinity it wraps to 0.
        /// </summary>
        public void Increment() => ++Value;
        public static implicit operator SimFrameNumber(uint absolute) => new SimFrameNumber(absolute);
        public static SimFrameNumber operator +(SimFrameNumber frame, long count) => new SimFrameNumber((uint)(frame.Value + count));
        /// <summary>
        /// The difference is signed: frame 3 - frame 5 is -2, and Infinity - frame 0 is 4294967295.
        /// </summary>
        public static long operator -(SimFrameNumber a, SimFrameNumber b) => (long)a.Value - b.Value;
        public SimFrameNumber Max(SimFrameNumber other) => this < other ? other : this;
        /// <summary>
        /// Unlike Increment, this returns a new frame; Infinity++ also yields frame 0.
        /// </summary>
        public static SimFrameNumber operator ++(SimFrameNumber frame) => new SimFrameNumber(frame.Value + 1);
        public static bool operator ==(SimFrameNumber a, SimFrameNumber b) => a.Value == b.Value;
        public static bool operator !=(SimFrameNumber a, SimFrameNumber b) => a.Value != b.Value;
        public static bool operator <(SimFrameNumber a, SimFrameNumber b) => a.Value < b.Value;
        public static bool operator >(SimFrameNumber a, SimFrameNumber b) => a.Value > b.Value;
        public static bool operator <=(SimFrameNumber a, SimFrameNumber b) => a.Value <= b.Value;
        public static bool operator >=(SimFrameNumber a, SimFrameNumber b) => a.Value >= b.Value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(SimFrameNumber other) => Value == other.Value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CompareTo(SimFrameNumber other) => Value.CompareTo(other.Value);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj) => obj is SimFrameNumber other && Equals(other);

        /// <summary>
        /// The cast is unchecked, so Infinity hashes to -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode() => (int)Value;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString() => Value == uint.MaxValue ? "Infinity" : Value.ToString();
    }
}
