namespace Carbon.Simulation
{
    /// <summary> Designed to expose an action context's secondary accessory target in the editor. </summary>
    public interface IDualTargetActionContext
    {
        /// <summary>
        /// A second target in addition to the context's main accessory.
        /// </summary>
        Target<Sim> SecondaryAccessory { get; }
    }
}
