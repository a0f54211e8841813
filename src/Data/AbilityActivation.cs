using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// One activation of an ability as the AI sees it: the target finders it reads its targets from.
    /// </summary>
    public sealed class AbilityActivation
    {
        public AbilityTargetComponent[] TargetComponents = System.Array.Empty<AbilityTargetComponent>();
    }

    /// <summary>
    /// A target finder of an ability's activation.
    /// </summary>
    public sealed class AbilityTargetComponent
    {
        public Reference<TargetFinderAttributesBase> TargetFinder;
    }
}
