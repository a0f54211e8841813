namespace Carbon.Simulation
{
    using Carbon.Core.Entities;
    using Carbon.Core.Pooling;
    using Carbon.Core.IO.Streams;

    /// <summary>
    /// Marks an entity as standing inside a camouflage provider and records whether it is hidden at
    /// present.
    /// </summary>
    public sealed class InsideCamouflageComponent : PooledComponentBase<Sim, InsideCamouflageComponent>
    {
        //--------------------------------------FIELDS--------------------------------------
        public Entity<Sim> CamouflageProviderEntity = Entity<Sim>.None;
        /// <summary>
        /// This is set when the unit enters and, for upkeep providers, again each tick; it is false
        /// after release.
        /// </summary>
        public bool IsHidden;

        //--------------------------------------PUBLIC METHODS--------------------------------------

        /// <summary>
        /// This must be called right before starting the simulation to indicate which ComponentID the simulation
        /// will use for pooling instances of this component class.
        /// </summary>
        public static void InitializePooledComponentID(EntitySystem<Sim> entitySystem, PoolManager componentPools)
        {
            PooledComponentBase<Sim, InsideCamouflageComponent>.InitializePooledComponentID(entitySystem, componentPools);
        }

        public static void ShutdownPooledComponentID()
        {
            PooledComponentBase<Sim, InsideCamouflageComponent>.ShutdownPooledComponentID();
        }

        //--------------------------------------PROTECTED METHODS--------------------------------------

        protected override void OnPoolObjectReleased()
        {
            // Both fields go back to their defaults so a reused component does not start hidden or
            // tied to an old provider.
            CamouflageProviderEntity = Entity<Sim>.None;
            IsHidden = false;
        }
    }
}
