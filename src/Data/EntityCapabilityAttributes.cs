namespace Carbon.Simulation.Data
{
    using Attributes;
    using Core;
    using Core.Entities;
    using CoreAttrBase = Core.Attributes;

    using System.Runtime.CompilerServices;

    /// <summary>
    /// The attributes describing the archtype and capabilities of an entity.
    /// </summary>
    [AttributeType]
    public sealed class EntityCapabilityAttributes : EntityBlueprintElement
    {
        /// <summary>
        /// The archtype and capability values are exposed to designers through PropertyMetadata.
        /// </summary>
        private EntityArchtype m_archtype;
        private EntityCapability m_capability;

        /// <summary>
        /// Gets or sets entity archtype
        /// </summary>
        [PropertyMetadata( true, "Archtype", "Capability", "What is the archtype of this entity?" )]
        public EntityArchtype Archtype
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return m_archtype; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { m_archtype = value; }
        }

        /// <summary>
        /// Gets or sets entity capability.
        /// </summary>
        [PropertyMetadata( true, "Capability", "Capability", "What are the special capabilities of this entity?" )]
        public EntityCapability Capability
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return m_capability; }
            [MethodImpl( MethodImplOptions.NoInlining )]
            set { m_capability = value; }
        }

        /// <summary>Initializes a new instance of the <see cref="EntityCapabilityAttributes" /> class.</summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public EntityCapabilityAttributes()
            : base()
        { }
    }
}
