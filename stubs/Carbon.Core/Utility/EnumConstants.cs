// Stands in for the absent engine: figures of an enum type computed once, and the enum seen as a System.Enum.
using System;
using System.Linq;

namespace Carbon.Core.Utility
{
    public static class EnumConstants<T> where T : struct
    {
        public static readonly int ValueCount = Enum.GetValues(typeof(T)).Length;

        public static readonly T MaxValue = Enum.GetValues(typeof(T)).Cast<T>().DefaultIfEmpty().Max();
    }

    public static class EnumExtensions
    {
        public static Enum UnityToSystemEnum<T>(this T value) where T : struct => (Enum)(object)value;
    }
}
