// Stands in for the absent engine: a cell value of an influence map (int or Real) with its generic arithmetic.
namespace Carbon.Core.Numerics
{
    using System;
    using System.Collections.Generic;
    using Carbon.Core.Numerics.Q64;

    public struct Number<T> where T : struct, IEquatable<T>
    {
        public static readonly T MaxPositiveValue = typeof(T) == typeof(int) ? (T)(object)int.MaxValue : (T)(object)Real.MaxValue;
        public static readonly T OnePointZero = typeof(T) == typeof(int) ? (T)(object)1 : (T)(object)Real.One;

        public T Value;

        public Number(T value)
        {
            Value = value;
        }

        public static implicit operator Number<T>(T value) => new Number<T>(value);
        public static implicit operator T(Number<T> number) => number.Value;

        // An int value reads as that many whole units.
        public static explicit operator Real(Number<T> number) => number.Value is int whole ? (Real)whole : (Real)(object)number.Value;

        public static Number<T> operator +(Number<T> a, T b) => a + new Number<T>(b);

        public static Number<T> operator -(Number<T> a, T b)
        {
            if (typeof(T) == typeof(int))
            {
                return new Number<T>((T)(object)((int)(object)a.Value - (int)(object)b));
            }

            return new Number<T>((T)(object)((Real)(object)a.Value - (Real)(object)b));
        }

        public static Number<T> operator +(Number<T> a, Number<T> b)
        {
            if (typeof(T) == typeof(int))
            {
                return new Number<T>((T)(object)((int)(object)a.Value + (int)(object)b.Value));
            }

            return new Number<T>((T)(object)((Real)(object)a.Value + (Real)(object)b.Value));
        }
    }

    public static class NumberComparisons
    {
        public static bool GreaterThan<T>(this T a, T b) where T : struct => Comparer<T>.Default.Compare(a, b) > 0;

        public static bool LessThan<T>(this T a, T b) where T : struct => Comparer<T>.Default.Compare(a, b) < 0;
    }
}
