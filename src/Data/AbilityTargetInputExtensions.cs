namespace Carbon.Simulation.Data
{
    public static class AbilityTargetInputExtensions
    {
        /// <summary>
        /// The enum's order is the number of targets: NoTarget 0, SingleTarget 1, DualTarget 2.
        /// </summary>
        public static int ToTargetCount(this AbilityTargetInput targetInput)
        {
            return (int)targetInput;
        }
    }
}
