/*
 * A pooled synchronous event that asks EntityRegistryProcessor to add an entity to, or remove it
 * from, one of an owner's registries. Callers fill it only through GetEvent, because every setter
 * is private; GetEvent reserves an instance from the event pool and sets the owner, the registry
 * key, the entity and the operation. When the event is released, OnEventReleased clears all four
 * fields before the base release, so a reused instance carries nothing from its last use.
 */
using System.Runtime.CompilerServices;
using Carbon;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Data;
using Log = Carbon.Utilities.Log;

namespace Carbon.Simulation
{
    /// <summary>
    /// External event that is sent from an entity to the <see cref="EntityRegistryProcessor"/>.
    /// This triggers the entity registration flow for adding or removing a registered entity.
    /// </summary>
    public class ModifyEntityRegistryEvent : SynchronousEvent<ModifyEntityRegistryEvent>
    {
        /// <summary>
        /// Owner raising the event.
        /// </summary>
        private Entity<Sim> mRegisterOwner;
        /// <summary>
        /// The processor uses this entity to find or create the EntityRegistryCollection whose
        /// registry is changed.
        /// </summary>
        public Entity<Sim> RegisterOwner
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mRegisterOwner; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mRegisterOwner = value; }
        }
        /// <summary>
        /// The register this should modify.
        /// </summary>
        private EntityRegistryKeyAttributes mRegistry;
        /// <summary>
        /// Must equal the Key.Target of one of the owner's configured registries, or the processor
        /// logs an error and changes nothing.
        /// </summary>
        public EntityRegistryKeyAttributes Registry
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mRegistry; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mRegistry = value; }
        }
        /// <summary>
        /// Entity to register.
        /// </summary>
        private Entity<Sim> mRegistrationEntity;
        /// <summary>
        /// The entity added or removed; it can differ from RegisterOwner.
        /// </summary>
        public Entity<Sim> RegistrationEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mRegistrationEntity; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mRegistrationEntity = value; }
        }
        /// <summary>
        /// Whether it should add or remove the <see cref="RegistrationEntity"/> from <see cref="Registry"/>.
        /// </summary>
        private ModificationOperation mRegistryModifier;
        /// <summary>
        /// Add routes the event to registering and Remove routes it to deregistering; any other
        /// value is logged as an error.
        /// </summary>
        public ModificationOperation RegistryModifier
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mRegistryModifier; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mRegistryModifier = value; }
        }

        //--------------------------------------------------------------------------
        //-- Public Static Helper Methods                                         --
        //--------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ModifyEntityRegistryEvent GetEvent(Entity<Sim> registerOwner, EntityRegistryKeyAttributes registry, Entity<Sim> registrationEntity,
            ModificationOperation registryModifier)
        {
            // The instance comes from the shared event pool, so a reference to it must not be kept
            // after it is released.
            var ev = Pool.Reserve();
            ev.RegisterOwner = registerOwner;
            ev.Registry = registry;
            ev.RegistrationEntity = registrationEntity;
            ev.RegistryModifier = registryModifier;

            return ev;
        }

        //--------------------------------------------------------------------------
        //-- Event Interface Methods                                              --
        //--------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            RegisterOwner = null;
            Registry = null;
            RegistrationEntity = null;
            // Invalid is the reset value; if a released instance is handled, the processor logs it
            // as an invalid modifier.
            RegistryModifier = ModificationOperation.Invalid;

            // The base release runs only after this event's own fields are cleared.
            base.OnEventReleased();
        }
    }
}
