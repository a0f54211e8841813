/*
 * A goal that does nothing: Enter and Tick are empty, and it never asks to leave when other goals
 * sit after it. It is a singleton, so one shared instance serves every entity.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public sealed class NoOpGoal : SingletonGoalBase< NoOpGoal >
    {
        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public override bool ShouldExitIfNotLast( Entity< Sim > entity )
        {
            // Returning false keeps this goal in place even when it is not the last goal.
            return false;
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public override void Enter( Entity< Sim > entity, EntityProcess< Sim, SimCreationPayload > entityProcess )
        { }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public override void Tick( Entity< Sim > entity, EntityProcess< Sim, SimCreationPayload > entityProcess )
        { }
    }
}
