namespace Carbon.Simulation
{
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Core.Pooling;
    using Carbon.Core.IO.Streams;
    using Carbon.Simulation.Data;

    /// <summary>
    /// Pooled component that holds the camouflage attributes of an entity that provides camouflage,
    /// such as a trigger volume.
    /// </summary>
    public sealed class CamouflageProviderComponent : PooledComponentBase<Sim, CamouflageProviderComponent>
    {
        //--------------------------------------FIELDS--------------------------------------
        public CamouflageProviderAttributes Attributes { get; private set; }

        //--------------------------------------PUBLIC METHODS--------------------------------------

        /// <summary>
        /// This must be called right before starting the simulation to indicate which ComponentID the simulation
        /// will use for pooling instances of this component class.
        /// </summary>
        public static void InitializePooledComponentID(EntitySystem<Sim> entitySystem, PoolManager componentPools)
        {
            // Sets up the pool ID for this component; it must run before any Reserve and is paired
            // with ShutdownPooledComponentID.
            PooledComponentBase<Sim, CamouflageProviderComponent>.InitializePooledComponentID(entitySystem, componentPools);
        }

        public static void ShutdownPooledComponentID()
        {
            PooledComponentBase<Sim, CamouflageProviderComponent>.ShutdownPooledComponentID();
        }

        public static CamouflageProviderComponent Reserve(CamouflageProviderAttributes attributes)
        {
            var instance = Reserve();
            // The attributes object is shared rather than copied, and it is cleared on release.
            instance.Attributes = attributes;
            return instance;
        }

        //--------------------------------------PROTECTED METHODS--------------------------------------

        protected override void OnPoolObjectReleased()
        {
            Attributes = null;
        }
    }
}
