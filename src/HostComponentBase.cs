/*
 * Base for pooled host components that hold a host's attributes and its current occupants. Reserve
 * takes a component from the PooledComponentBase pool and sets its attributes.
 * OnPoolObjectReleased empties both before the base release, so the next Reserve starts with no
 * stale attributes or occupants.
 */
using Carbon.Core.Entities;
using Carbon.Core.Collections;
using System.Runtime.CompilerServices;
using System;

namespace Carbon.Simulation
{
    public class HostComponentBase<TEntity, TComponent> : PooledComponentBase<TEntity, TComponent>
        where TEntity : EntityType
        where TComponent : HostComponentBase<TEntity, TComponent>, new()
    {
        public IHostAttributes Attributes { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        /// <summary>
        /// The initial capacity is kExpectedOccupantsPerHost (20). The same constant sizes the
        /// occupant list in HostWithOccupantsDestroyedEvent.
        /// </summary>
        public readonly Collection<Entity<TEntity>> Occupants = new Collection<Entity<TEntity>>(kExpectedOccupantsPerHost);
        public const int kExpectedOccupantsPerHost = 20;

        [MethodImpl(MethodImplOptions.NoInlining)]
        [Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public HostComponentBase() : base()
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected static THostComponent Reserve<THostComponent>(IHostAttributes attributes)
            where THostComponent : HostComponentBase<TEntity, TComponent>, new()
        {
            // The base Reserve returns the pool's element type, so it is cast through object to
            // reach THostComponent. The cast fails if the pooled type is not a THostComponent.
            var component = (THostComponent)(object)PooledComponentBase<TEntity, TComponent>.Reserve();
            component.Attributes = attributes;
            return component;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // Cleared before calling the base so the component is empty by the time the base
            // release handles it.
            Attributes = null;
            Occupants.Clear();
            base.OnPoolObjectReleased();
        }
    }
}
