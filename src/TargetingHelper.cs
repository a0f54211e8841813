namespace Carbon.Simulation
{
    /// <summary>
    /// What the AI's infrastructure manager knows of an ability's targets: the tags an ability's
    /// target must carry (none: any target) and when its effect is processed.
    /// </summary>
    public static class TargetingHelper
    {
        [System.Flags]
        public enum EntityTag
        {
            SimTagNone = 0,
        }

        public enum EffectProcessType
        {
            Immediate = 0,
            Deferred,
        }
    }
}
