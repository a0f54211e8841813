/*
 * A pooled external event reporting that a status effect instance was added to an entity, with the
 * effect's attributes. GetEvent reserves an instance and fills it, and Clone copies both values
 * into a fresh instance aimed at all named receivers.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class StatusEffectInstanceAddedEvent : ExternalEvent< StatusEffectInstanceAddedEvent >
    {
        public Entity< Sim > Entity { [ MethodImpl( MethodImplOptions.NoInlining ) ] get; [ MethodImpl( MethodImplOptions.NoInlining ) ] private set; }

        public StatusEffectAttributes Attributes { [ MethodImpl( MethodImplOptions.NoInlining ) ] get; [ MethodImpl( MethodImplOptions.NoInlining ) ] private set; }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override StatusEffectInstanceAddedEvent Clone()
        {
            var output = Reserve();

            // Targeting is set to all named receivers, not copied from the original.
            output.TargetAllNamedReceivers();

            output.Entity    = Entity;
            output.Attributes = Attributes;
            
            return output;
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public static StatusEffectInstanceAddedEvent GetEvent( Entity< Sim > entity, StatusEffectAttributes attributes )
        {
            var ev = PooledObject.Reserve<StatusEffectInstanceAddedEvent>();

            ev.Entity    = entity;
            ev.Attributes = attributes;

            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // The entity is set to null before the base release runs.
            Entity = null;

            base.OnEventReleased();
        }
    }
}
