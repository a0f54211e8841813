/*
 * Pooled external event that reports one change to an entity registry: who owns it, which registry
 * key, which entity changed and how. GetEvent fills a pooled instance, and Clone copies all four
 * values into another pooled instance. Releasing resets them, so a reused event carries no stale
 * entity or registry reference.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// The generic parameter lets the same event carry entities of any EntityType.
    /// </summary>
    public class EntityRegistryModifiedEvent<TEntity> : ExternalEvent<EntityRegistryModifiedEvent<TEntity>>
        where TEntity : EntityType
    {
        #region private members
        /// <summary>
        /// Backing fields for the four properties below, written only through their private
        /// setters.
        /// </summary>
        private Entity<TEntity> ach;
        private EntityRegistryKeyAttributes aci;
        private Entity<TEntity> acj;
        private RegistryModification ack;
        #endregion
        #region public properties
        /// <summary>
        /// Entity/Commander that owns the registry
        /// </summary>
        public Entity<TEntity> RegisterOwner
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ach; [MethodImpl(MethodImplOptions.NoInlining)]
            private set => ach = value;
        }
        /// <summary>
        /// Register being modified
        /// </summary>
        public EntityRegistryKeyAttributes Registry
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => aci; [MethodImpl(MethodImplOptions.NoInlining)]
            private set => aci = value;
        }
        /// <summary>
        /// Entity being modified to the register
        /// </summary>
        public Entity<TEntity> RegistrySubject
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => acj; [MethodImpl(MethodImplOptions.NoInlining)]
            private set => acj = value;
        }
        /// <summary>
        /// Modification taken on the entity for the register
        /// </summary>
        public RegistryModification Modification
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => ack; [MethodImpl(MethodImplOptions.NoInlining)]
            private set => ack = value;
        }
        #endregion
        #region public override methods
        /// <summary>
        /// A shallow copy: the registry attributes object is shared between the original and the
        /// clone, not duplicated.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override EntityRegistryModifiedEvent<TEntity> Clone()
        {
            var clone = GetFromPool<EntityRegistryModifiedEvent<TEntity>>();

            clone.RegisterOwner = RegisterOwner;
            clone.Registry = Registry;
            clone.RegistrySubject = RegistrySubject;
            clone.Modification = Modification;

            return clone;
        }
        #endregion
        #region public static methods
        /// <summary>
        /// The only public way to set the values, since all setters are private; each new instance
        /// is taken from the pool here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityRegistryModifiedEvent<TEntity> GetEvent(Entity<TEntity> registerOwner, EntityRegistryKeyAttributes registry, Entity<TEntity> registrySubject, RegistryModification modification)
        {
            var newEvent = GetFromPool<EntityRegistryModifiedEvent<TEntity>>();

            newEvent.RegisterOwner = registerOwner;
            newEvent.Registry = registry;
            newEvent.RegistrySubject = registrySubject;
            newEvent.Modification = modification;

            return newEvent;
        }
        #endregion
        #region protected methods
        /// <summary>
        /// After release, RegisterOwner and RegistrySubject read as Invalid and Registry reads as
        /// null until GetEvent or Clone fills the instance again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            RegisterOwner = Entity<TEntity>.Invalid;
            Registry = null;
            RegistrySubject = Entity<TEntity>.Invalid;
            Modification = default(RegistryModification);
        }
        #endregion
    } // End of EntityRegistryModifiedEvent class

}
