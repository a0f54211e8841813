/*
 * A pooled external event reporting that an entity's status effect component was modified, along
 * with the kind of modification. GetEvent reserves an instance and sets both values. Clone
 * reserves a fresh instance, aims it at all named receivers and copies both values. Release resets
 * both before the base release.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class StatusEffectComponentModifiedEvent : ExternalEvent< StatusEffectComponentModifiedEvent >
    {
        public ModificationOperation Modification { [ MethodImpl( MethodImplOptions.NoInlining ) ] get; [ MethodImpl( MethodImplOptions.NoInlining ) ] private set; }
        
        public Entity< Sim > Entity { [ MethodImpl( MethodImplOptions.NoInlining ) ] get; [ MethodImpl( MethodImplOptions.NoInlining ) ] private set; }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public override StatusEffectComponentModifiedEvent Clone()
        {
            var output = Reserve();

            // The clone targets all named receivers instead of copying the original's targeting.
            output.TargetAllNamedReceivers();
            
            output.Modification = Modification;
            output.Entity     = Entity;

            return output;
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public static StatusEffectComponentModifiedEvent GetEvent(
            ModificationOperation modification,
            Entity< Sim >          entity )
        {
            var e = PooledObject.Reserve<StatusEffectComponentModifiedEvent>();

            e.Modification = modification;
            e.Entity     = entity;

            return e;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Modification = default;
            // Both values are cleared so a pooled instance keeps no entity between uses.
            Entity       = default;
            
            base.OnEventReleased();
        }
    }
}
