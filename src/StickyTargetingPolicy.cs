/*
 * Whether a kept target stays kept only while in range or at any range.
 */
namespace Carbon.Simulation
{
    public enum StickyTargetingPolicy
    {
        OnlyIfInRange = 0,
        AtAnyRange = 1,
    }
}
