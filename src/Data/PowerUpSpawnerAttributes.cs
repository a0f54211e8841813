namespace Carbon.Simulation.Data
{
    using Attributes;
    using CoreAttributes = Core.Attributes;
    using Core;
    using Core.Entities;
    using Core.Pooling;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// The attributes declaring the behavior of a power up spawner.
    /// </summary>
    [AttributeType]
    public sealed class PowerUpSpawnerAttributes : EntityBlueprintElement
    {
        private bool m_canSpawnMandatory;

        /// <summary>
        /// Whether or not mandatory items can be spawned (e.g. payloads).
        /// </summary>
        [PropertyMetadata(true, "Can Spawn Mandatory", "Power Ups", "Whether or not mandatory items can be spawned (e.g. payloads).")]
        public bool CanSpawnMandatory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_canSpawnMandatory; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_canSpawnMandatory = value; }
        }

        /// <summary>Initializes a new instance of the <see cref="PowerUpSpawnerAttributes" /> class.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PowerUpSpawnerAttributes()
            : base()
        { }
    }
}
