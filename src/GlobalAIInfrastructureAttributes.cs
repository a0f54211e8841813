namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using Attributes;
    using Core;
    using Simulation.Data;

    /// <summary>
    /// This <see cref="Attribute" /> has the references to the AI infrastructure tags.
    /// </summary>
    [AttributeType]
    public sealed class GlobalAIInfrastructureAttributes : ObjectBase
    {
        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the HQ Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "HQ Tag", "Tag", "The tag used to to know if the entity is a HQ building")]
        public Reference<Tag> HQTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the Barracks Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Barracks Tag", "Tag", "The tag used to to know if the entity is Barracks building")]
        public Reference<Tag> BarracksTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the Factory Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Factory Tag", "Tag", "The tag used to to know if the entity is a Factory building")]
        public Reference<Tag> FactoryTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the Hangar Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Hangar Tag", "Tag", "The tag used to to know if the entity is a Hangar building")]
        public Reference<Tag> HangarTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the Worker Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Worker Tag", "Tag", "The tag used to to know if the entity is a Worker")]
        public Reference<Tag> WorkerTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the Infantry Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Infantry Tag", "Tag", "The tag used to to know if the entity is an Infantry unit")]
        public Reference<Tag> InfantryTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the Vehicle Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Vehicle Tag", "Armor", "The tag used to to know if the entity is a Vehicle unit")]
        public Reference<Tag> VehicleTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the Air Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Air Tag", "Tag", "The tag used to to know if the entity is an Air unit")]
        public Reference<Tag> AirTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Gets or sets the <see cref="Tag" /> for the Structure Entity.
        /// </summary>
        [RequiredReference]
        [PropertyMetadata(true, "Building Tag", "Tag", "The tag used to to know if the entity is a Building")]
        public Reference<Tag> BuildingTag { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
