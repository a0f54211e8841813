// Stands in for the absent engine: Q32.32 fixed-point scalar, deterministic on every machine.
namespace Carbon.Core.Numerics.Q64
{
    using System;

    public readonly struct Real : IEquatable<Real>, IComparable<Real>
    {
        private const int kFractionBits = 32;
        private const long kOneRaw = 1L << kFractionBits;

        public static readonly Real Zero = default;
        public static readonly Real One = new Real(kOneRaw, true);
        public static readonly Real Two = new Real(2 * kOneRaw, true);
        public static readonly Real Half = new Real(kOneRaw / 2, true);
        public static readonly Real OneHalf = Half;
        public static readonly Real TwoRcp = Half;
        public static readonly Real Ten = new Real(10 * kOneRaw, true);
        public static readonly Real Pi = new Real(13493037705L, true);
        public static readonly Real HalfPi = new Real(6746518852L, true);
        public static readonly Real TwoPi = new Real(26986075409L, true);
        public static readonly Real DegToRad = new Real(74961321L, true);
        public static readonly Real RadToDeg = new Real(246083499208L, true);
        public static readonly Real MaxValue = new Real(long.MaxValue, true);
        public static readonly Real MinValue = new Real(long.MinValue, true);
        public static readonly Real OneThousand = new Real(1000 * kOneRaw, true);
        public static readonly Real kZero = Zero;
        public static readonly Real OneDegree = DegToRad;
        public static readonly Real Epsilon1 = new Real(kOneRaw / 1000, true);
        public static readonly Real Infinity = MaxValue;

        private readonly long mRaw;

        private Real(long raw, bool _)
        {
            mRaw = raw;
        }

        public Real(int value)
        {
            mRaw = (long)value << kFractionBits;
        }

        // Whole part and the raw 32-bit fraction (in units of 2^-32).
        public Real(int whole, uint fraction)
        {
            mRaw = ((long)whole << kFractionBits) + fraction;
        }

        public long RawValue => mRaw;

        public long Raw => mRaw;

        // Low word of the raw value.
        public int Lo => (int)mRaw;

        public int IntegerValue => ToInt();

        public static int IntValue(Real value) => value.ToInt();

        // Nearest whole number, halves rounded up.
        public static long FastRound(Real value) => (value.mRaw + kOneRaw / 2) >> kFractionBits;

        public static Real FromRational(int numerator, int denominator) => new Real(numerator) / denominator;

        public int Sign() => System.Math.Sign(mRaw);

        public Real Sub(Real other) => this - other;

        public Real MulWith(Real other) => this * other;

        public bool NotEqual(Real other) => mRaw != other.mRaw;

        public bool LessThanOrEqual(Real other) => mRaw <= other.mRaw;

        public bool GreaterThanOrEqual(Real other) => mRaw >= other.mRaw;

        public static Real FromRawValue(long raw) => new Real(raw, true);
        public static Real UnsafeFromFloat(float value) => FromDouble(value);
        public static float UnsafeFloatValue(Real value) => (float)value;

        public static Real FromInt(int value) => new Real(value);

        public static Real Create(long value) => new Real(value << kFractionBits, true);

        public Real Clamp(Real min, Real max) => Clamp(this, min, max);

        public static Real ClampMinusOneToOne(Real value) => Clamp(value, -One, One);

        public Real Min(Real other) => Min(this, other);

        public Real Max(Real other) => Max(this, other);

        public Real Abs() => Abs(this);

        public Real Sqrt() => Sqrt(this);

        // Reciprocal, 1 / this.
        public Real Rcp() => One / this;

        public bool IsZero => mRaw == 0;

        // A fixed-point number is never infinite nor NaN.
        public bool IsFiniteAndNotNaN() => true;

        public Real Squared() => this * this;

        // Whole part, rounded towards minus infinity.
        public int ToInt() => (int)(mRaw >> kFractionBits);

        public static int ToInt(Real value) => value.ToInt();

        // A constant's value (marks a value computed once).
        public Real Constant() => this;

        public int GetChecksum() => (int)mRaw ^ (int)(mRaw >> 32);

        public static implicit operator Real(int value) => new Real(value);
        public static explicit operator Real(long value) => new Real(value << kFractionBits, true);
        public static explicit operator Real(float value) => FromDouble(value);
        public static explicit operator Real(double value) => FromDouble(value);
        public static explicit operator int(Real value) => (int)(value.mRaw >> kFractionBits);
        public static explicit operator long(Real value) => value.mRaw >> kFractionBits;
        public static explicit operator float(Real value) => (float)((double)value.mRaw / kOneRaw);
        public static explicit operator double(Real value) => (double)value.mRaw / kOneRaw;

        private static Real FromDouble(double value)
        {
            return new Real((long)System.Math.Round(value * kOneRaw), true);
        }

        public static Real operator +(Real a, Real b) => new Real(a.mRaw + b.mRaw, true);
        public static Real operator -(Real a, Real b) => new Real(a.mRaw - b.mRaw, true);
        public static Real operator -(Real a) => new Real(-a.mRaw, true);
        public static Real operator *(Real a, Real b) => new Real((long)(((Int128)a.mRaw * b.mRaw) >> kFractionBits), true);
        public static Real operator /(Real a, Real b) => new Real((long)(((Int128)a.mRaw << kFractionBits) / b.mRaw), true);
        public static Real operator %(Real a, Real b) => new Real(a.mRaw % b.mRaw, true);
        public static bool operator ==(Real a, Real b) => a.mRaw == b.mRaw;
        public static bool operator !=(Real a, Real b) => a.mRaw != b.mRaw;
        public static bool operator <(Real a, Real b) => a.mRaw < b.mRaw;
        public static bool operator >(Real a, Real b) => a.mRaw > b.mRaw;
        public static bool operator <=(Real a, Real b) => a.mRaw <= b.mRaw;
        public static bool operator >=(Real a, Real b) => a.mRaw >= b.mRaw;

        public static bool OpGreaterThanOrEqual(Real a, Real b) => a.mRaw >= b.mRaw;

        public static Real Abs(Real value) => value.mRaw < 0 ? -value : value;
        public static Real Min(Real a, Real b) => a.mRaw <= b.mRaw ? a : b;
        public static Real Max(Real a, Real b) => a.mRaw >= b.mRaw ? a : b;
        public static bool GreaterThanOrEqual(Real a, Real b) => a.mRaw >= b.mRaw;
        public Real ApproximateRand(Random random) => this * random.NextReal();
        public static Real Divide(Real a, Real b) => a / b;
        public static Real Subtract(Real a, Real b) => a - b;
        public static Real Multiply(Real a, Real b) => a * b;
        public static Real Sum(params Real[] values)
        {
            Real sum = Zero;
            for (int i = 0; i < values.Length; ++i)
            {
                sum += values[i];
            }

            return sum;
        }
        public static Real Clamp(Real value, Real min, Real max) => value < min ? min : (value > max ? max : value);
        public static Real Clamp01(Real value) => Clamp(value, Zero, One);

        // Towards zero, as a whole number.
        public static Real Truncate(Real value)
        {
            long whole = value.mRaw >= 0 ? value.mRaw & ~(kOneRaw - 1) : -((-value.mRaw) & ~(kOneRaw - 1));
            return new Real(whole, true);
        }

        public static Real Sqrt1(Real value) => Sqrt(value);

        public static Real Sqrt(Real value)
        {
            if (value.mRaw <= 0)
            {
                return Zero;
            }

            // Integer square root of raw << 32, so the result keeps 32 fraction bits.
            UInt128 n = (UInt128)(ulong)value.mRaw << kFractionBits;
            UInt128 result = 0;
            UInt128 bit = (UInt128)1 << 126;
            while (bit > n)
            {
                bit >>= 2;
            }

            while (bit != 0)
            {
                if (n >= result + bit)
                {
                    n -= result + bit;
                    result = (result >> 1) + bit;
                }
                else
                {
                    result >>= 1;
                }

                bit >>= 2;
            }

            return new Real((long)result, true);
        }

        public static Real Sin(Real angle)
        {
            // Reduce to [-pi, pi], then to [-pi/2, pi/2] by sin(pi - x) = sin(x).
            long raw = angle.mRaw % TwoPi.mRaw;
            if (raw > Pi.mRaw)
            {
                raw -= TwoPi.mRaw;
            }
            else if (raw < -Pi.mRaw)
            {
                raw += TwoPi.mRaw;
            }

            if (raw > HalfPi.mRaw)
            {
                raw = Pi.mRaw - raw;
            }
            else if (raw < -HalfPi.mRaw)
            {
                raw = -Pi.mRaw - raw;
            }

            // Taylor series x - x^3/3! + x^5/5! - ...
            Real x = new Real(raw, true);
            Real x2 = x * x;
            Real term = x;
            Real sum = x;
            for (int n = 2; n <= 22; n += 2)
            {
                term = -term * x2 / (n * (n + 1));
                sum += term;
            }

            return sum;
        }

        public static Real Cos(Real angle) => Sin(angle + HalfPi);

        public static Real Atan2(Real y, Real x)
        {
            if (x.mRaw == 0)
            {
                return y.mRaw > 0 ? HalfPi : (y.mRaw < 0 ? -HalfPi : Zero);
            }

            Real atan = Atan(y / x);
            if (x.mRaw > 0)
            {
                return atan;
            }

            return y.mRaw >= 0 ? atan + Pi : atan - Pi;
        }

        public static Real Atan(Real value)
        {
            bool negative = value.mRaw < 0;
            Real x = Abs(value);
            bool inverted = x > One;
            if (inverted)
            {
                x = One / x;
            }

            // Halve the angle twice: atan(x) = 2 atan(x / (1 + sqrt(1 + x^2))), so |x| <= tan(pi/16).
            x = x / (One + Sqrt(One + x * x));
            x = x / (One + Sqrt(One + x * x));
            Real x2 = x * x;
            Real power = x;
            Real sum = x;
            for (int n = 1; n <= 12; n++)
            {
                power = -power * x2;
                sum += power / (2 * n + 1);
            }

            sum = new Real(sum.mRaw * 4, true);
            if (inverted)
            {
                sum = HalfPi - sum;
            }

            return negative ? -sum : sum;
        }

        public bool Equals(Real other) => mRaw == other.mRaw;

        public override bool Equals(object obj) => obj is Real other && mRaw == other.mRaw;

        public override int GetHashCode() => mRaw.GetHashCode();

        public int CompareTo(Real other) => mRaw.CompareTo(other.mRaw);

        public override string ToString() => ((double)this).ToString("0.######", System.Globalization.CultureInfo.InvariantCulture);

        // Nearest whole number, halves rounded up.
        public static Real Round(Real value) => new Real((value.mRaw + kOneRaw / 2) & ~(kOneRaw - 1), true);
        public static readonly Real Four = new Real(4 * kOneRaw, true);
    }
}
