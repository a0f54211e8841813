using Carbon.Core.Entities;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    //! @InternalComponent
    //! @brief Used by entities that are a member of an activation group, to get access to that group entity.
    //!
    public sealed class ActivationGroupOwnershipComponent : PooledComponentBase<Sim, ActivationGroupOwnershipComponent>
    {
        /// <summary>
        /// Links a pooled component to its group entity, and the link is reset on release.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        public static ActivationGroupOwnershipComponent Reserve( Entity<Sim> groupEntity )
        {
            var component = Reserve();

            component.GroupEntity = groupEntity;

            return component;
        }

        public Entity<Sim> GroupEntity;

        [MethodImpl( MethodImplOptions.NoInlining )]
        protected override void OnPoolObjectReleased()
        {
            base.OnPoolObjectReleased();
            
            // Reset so that a reused component never points at a stale group.
            GroupEntity = Entity<Sim>.Invalid;
        }
    }
}
