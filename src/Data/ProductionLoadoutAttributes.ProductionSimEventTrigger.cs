namespace Carbon.Simulation.Data
{
    public sealed partial class ProductionLoadoutAttributes
    {
        /// <summary>
        /// Runs an action when the production event it names happens.
        /// </summary>
        public sealed class ProductionSimEventTrigger : SimEventTriggerBase<ProductionEventID>
        {
        }
    }
}
