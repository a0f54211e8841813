// Stands in for the absent engine: temporary; replaced by the numerics and collections parts at merge.
// Only the members that the map stand-in uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Carbon.Core.Numerics.Q64
{
    public readonly struct Real : IEquatable<Real>
    {
        private readonly long mRaw;
        private Real(long raw) { mRaw = raw; }

        public static readonly Real Zero = new Real(0);
        public static readonly Real One = new Real(1L << 32);

        public static Real UnsafeFromFloat(float value) => new Real((long)(value * 4294967296.0));
        public static float UnsafeFloatValue(Real value) => (float)(value.mRaw / 4294967296.0);
        public static implicit operator Real(int value) => new Real((long)value << 32);
        public static explicit operator long(Real value) => value.mRaw >> 32;

        public static Real operator +(Real a, Real b) => new Real(a.mRaw + b.mRaw);
        public static Real operator -(Real a, Real b) => new Real(a.mRaw - b.mRaw);
        public static Real operator *(Real a, Real b) => new Real((long)(((Int128)a.mRaw * b.mRaw) >> 32));
        public static Real operator /(Real a, Real b) => new Real((long)(((Int128)a.mRaw << 32) / b.mRaw));
        public static bool operator <(Real a, Real b) => a.mRaw < b.mRaw;
        public static bool operator >(Real a, Real b) => a.mRaw > b.mRaw;
        public static bool operator <=(Real a, Real b) => a.mRaw <= b.mRaw;
        public static bool operator >=(Real a, Real b) => a.mRaw >= b.mRaw;
        public static bool operator ==(Real a, Real b) => a.mRaw == b.mRaw;
        public static bool operator !=(Real a, Real b) => a.mRaw != b.mRaw;

        public bool Equals(Real other) => mRaw == other.mRaw;
        public override bool Equals(object obj) => obj is Real other && Equals(other);
        public override int GetHashCode() => mRaw.GetHashCode();
    }

    public struct Vector2
    {
        public Real X;
        public Real Y;

        public static readonly Vector2 Zero = default;

        public Vector2(Real x, Real y) { X = x; Y = y; }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
    }

    public struct Vector3
    {
        public Real X;
        public Real Y;
        public Real Z;

        public static readonly Vector3 Zero = default;

        public Vector3(Real x, Real y, Real z) { X = x; Y = y; Z = z; }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator *(Vector3 a, Real b) => new Vector3(a.X * b, a.Y * b, a.Z * b);
    }

    public struct Rect
    {
        public Vector2 Min;
        public Vector2 Max;

        public Rect(Vector2 position, Real width, Real height)
        {
            Min = position;
            Max = new Vector2(position.X + width, position.Y + height);
        }
    }
}

namespace Carbon.Core.Collections
{
    public class Collection<T> : IEnumerable<T>
    {
        private readonly List<T> mItems = new List<T>();

        public int Count => mItems.Count;
        public T this[int index] => mItems[index];
        public void Add(T item) => mItems.Add(item);
        public void Clear() => mItems.Clear();
        public List<T>.Enumerator GetEnumerator() => mItems.GetEnumerator();
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => mItems.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => mItems.GetEnumerator();
    }
}

namespace Carbon.Core.Algorithms
{
    public interface IPredicate<T>
    {
        bool Invoke(T value);
    }
}
