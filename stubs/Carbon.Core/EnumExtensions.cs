// Stands in for the absent engine: bit tests on flag enums without boxing.
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public static class EnumExtensions
    {
        // True when every bit of bits is set in value (so None always passes).
        public static bool HasBits<T>(this T value, T bits) where T : unmanaged, Enum
        {
            ulong mask = ToBits(bits);
            return (ToBits(value) & mask) == mask;
        }

        // True when value shares a bit with flag (so None never passes).
        public static bool HasFlagFast<T>(this T value, T flag) where T : unmanaged, Enum
        {
            return (ToBits(value) & ToBits(flag)) != 0;
        }

        private static ulong ToBits<T>(T value) where T : unmanaged, Enum
        {
            switch (System.Runtime.CompilerServices.Unsafe.SizeOf<T>())
            {
                case 1: return System.Runtime.CompilerServices.Unsafe.As<T, byte>(ref value);
                case 2: return System.Runtime.CompilerServices.Unsafe.As<T, ushort>(ref value);
                case 4: return System.Runtime.CompilerServices.Unsafe.As<T, uint>(ref value);
                default: return System.Runtime.CompilerServices.Unsafe.As<T, ulong>(ref value);
            }
        }
    }
}
