/*
 * Per-entity aggro state taken from a component pool. Reserve fills it from AggroAttributes and
 * starts it out of aggro, with a default-constructed reaction target, a zero leash position and a
 * zero leash timer. The release hook puts back those same defaults and drops the attributes, so a
 * reused component never carries a previous owner's state.
 */
namespace Carbon.Simulation
{
    using Carbon.Simulation.Data;
    using Carbon.Core;
    using Q64 = Carbon.Core.Numerics.Q64;
    using System.Runtime.CompilerServices;

    public sealed class AggroComponent : PooledComponentBase<Sim, AggroComponent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AggroComponent Reserve(AggroAttributes attributes)
        {
            var aggroComponent = Reserve();

            aggroComponent.Attributes = attributes;
            // Only units not in aggro are offered hearing reports by AggroReactionProcessor.OnHitEvent.
            aggroComponent.CurrentAggroState = AggroState.NotInAggro;
            aggroComponent.AggroReactionTarget = new Target<Sim>();
            aggroComponent.LeashPosition2D = Q64.Vector2.Zero;
            aggroComponent.LeashTimer = Q64.Real.Zero;

            return aggroComponent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            base.OnPoolObjectReleased();

            // Cleared so the pooled component holds no reference to the last owner's attributes.
            Attributes = null;
            CurrentAggroState = AggroState.NotInAggro;
            AggroReactionTarget = new Target<Sim>();
            LeashPosition2D = Q64.Vector2.Zero;
            LeashTimer = Q64.Real.Zero;
        }

        public AggroAttributes Attributes;

        public AggroState CurrentAggroState;

        public Target<Sim> AggroReactionTarget;

        public Q64.Vector2 LeashPosition2D;

        public Q64.Real LeashTimer;
    }
}
