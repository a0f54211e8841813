using Carbon.Simulation;

namespace Carbon.Extensions
{
    /// <summary>
    /// The values of enums that code walks through, in declaration order.
    /// </summary>
    public static class EnumWrapperExt
    {
        public static readonly TechState[] techState = (TechState[])System.Enum.GetValues(typeof(TechState));
    }
}
