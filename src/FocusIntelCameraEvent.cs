/*
 * Carries a commander and a target to look at as an external event. GetEvent(commander, target)
 * takes an instance from the base GetEvent and fills both properties, which only that method can
 * set. Clone rebuilds the event through the same call and then copies the base event parameters,
 * so any new property must be added in both places.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class FocusIntelCameraEvent<TEntity> : ExternalEvent<FocusIntelCameraEvent<TEntity>>
        where TEntity : EntityType
    {
        public Core.Entities.Entity<Sim> Commander { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; 
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; }

        /// <summary>
        /// Typed by the class's TEntity, while Commander is always an Entity&lt;Sim&gt;, so the
        /// target need not share the commander's entity type.
        /// </summary>
        public Target<TEntity> LookAtTarget { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; 
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override FocusIntelCameraEvent<TEntity> Clone()
        {
            FocusIntelCameraEvent<TEntity> clone = GetEvent(Commander, LookAtTarget);
            clone.CopyBaseParametersFrom(this);
            return clone;
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static FocusIntelCameraEvent<TEntity> GetEvent(
            Core.Entities.Entity<Sim> commander,
            Target<TEntity> lookAtTarget)
        {
            FocusIntelCameraEvent<TEntity> ev = GetEvent();
            ev.Commander = commander;
            ev.LookAtTarget = lookAtTarget;
            return ev;
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
        }
    }
}
