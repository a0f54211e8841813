/*
 * Carries a request to spawn a power-up as a pooled synchronous event, holding where the power-up
 * appears, which way it faces, which commander it belongs to and the action attributes it uses.
 * GetEvent reserves an instance and sets all four values, and OnEventReleased clears them so that
 * a later reservation starts empty. PowerUpGlobalAttributes holds two required references: a
 * default power-up commander blueprint and the buff that makes a power-up untargetable.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Core.Components;
using Carbon.Core.Map;
using Carbon.Core.Pipeline;
using Carbon.Core.Diagnostics;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// The setters are private, so outside this class GetEvent is the only way to fill an event,
    /// and handlers can only read it.
    /// </summary>
    public class RequestSpawnPowerUpEvent : SynchronousEvent<RequestSpawnPowerUpEvent>
    {
        private Vector3 mPosition;

        private Orientation2 mOrientation;

        private Entity<Sim> mCommander;

        private PowerUpActionAttributes mActionAttributes;
        
        public Vector3 Position { [MethodImpl(MethodImplOptions.NoInlining)] get { return mPosition; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mPosition = value; } }

        public Orientation2 Orientation { [MethodImpl(MethodImplOptions.NoInlining)] get { return mOrientation; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mOrientation = value; } }

        public Entity<Sim> Commander { [MethodImpl(MethodImplOptions.NoInlining)] get { return mCommander; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mCommander = value; } }

        public PowerUpActionAttributes ActionAttributes { [MethodImpl(MethodImplOptions.NoInlining)] get { return mActionAttributes; } [MethodImpl(MethodImplOptions.NoInlining)] private set { mActionAttributes = value; } }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RequestSpawnPowerUpEvent GetEvent(Vector3 position, Orientation2 orientation, Entity<Sim> commander, PowerUpActionAttributes actionAttributes)
        {
            // The pooled instance is reused, so every field is set here.
            RequestSpawnPowerUpEvent ev = Reserve();
            ev.Position = position;
            ev.Orientation = orientation;
            ev.Commander = commander;
            ev.ActionAttributes = actionAttributes;
            return ev;
        }

        /// <summary>
        /// Runs when the event goes back to its pool. Each field returns to an empty value, so a
        /// released event holds no commander or attributes object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Position = Vector3.Zero;
            Orientation = default;
            // An empty commander is written as Entity<Sim>.None, not as the type's default value.
            Commander = Entity<Sim>.None;
            ActionAttributes = null;
        }
    }
    
    [AttributeType]
    public sealed class PowerUpGlobalAttributes : ObjectBase
    {
        /// <summary>
        /// These are the backing fields for the two references. Unlike the event's properties,
        /// these setters are public.
        /// </summary>
        private Reference<EntityBlueprint> mDefaultPowerUpCommander;

        private Reference<BuffAttributes> mUntargetableBuffAttributes;

        [RequiredReference]
        [PropertyMetadata(true, "Default PowerUp Commander", "PowerUp", "The commander used by default by power up.")]
        public Reference<EntityBlueprint> DefaultPowerUpCommander { [MethodImpl(MethodImplOptions.NoInlining)] get { return mDefaultPowerUpCommander; } [MethodImpl(MethodImplOptions.NoInlining)] set { mDefaultPowerUpCommander = value; } }
        
        [RequiredReference]
        [PropertyMetadata(true, "Untargetable Buff", "PowerUp", "The buff used to make a powerup untargetable.")]
        public Reference<BuffAttributes> UntargetableBuffAttributes { [MethodImpl(MethodImplOptions.NoInlining)] get { return mUntargetableBuffAttributes; } [MethodImpl(MethodImplOptions.NoInlining)] set { mUntargetableBuffAttributes = value; } }
    }
}
