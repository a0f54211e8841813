/*
 * Defines a pooled external event that tells Sim to start tracking capture of one entity. The
 * event carries capture, reversal and decay times, a deactivate-on-capture flag and a callback for
 * when capture completes. It also carries a trigger volume, given by owner, name, radius and
 * height constraint, plus filter, enter and exit delegates over entities. Instances come only from
 * GetEvent, which reserves one from CarbonPool and overwrites every property. Clone feeds the
 * current values back through GetEvent.
 */
using System;
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;

using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Send this event to Sim to begin tracking the "capturable" state of an entity.
    /// </summary>
    public sealed class AddCapturableEvent : ExternalEvent<AddCapturableEvent>
    {
        
        /// <summary>
        /// Every setter is private, so outside code cannot change these values after GetEvent fills
        /// them.
        /// </summary>
        public Entity<Sim> CapturableEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Real CaptureTime { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Real CaptureReversalTime { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Real DecayTime { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public bool DeactivateOnCapture { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public IUnparameterizedActionDelegate OnCaptured { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// These three delegates take the entity that interacts with the trigger volume.
        /// </summary>
        public IParameterizedPredicateDelegate<Entity<Sim>> Filter { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public IParameterizedActionDelegate<Entity<Sim>> OnEnter { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public IParameterizedActionDelegate<Entity<Sim>> OnExit { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Entity<Sim> TriggerVolumeOwner { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public String TriggerVolumeName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public Real Radius { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public HeightConstraint HeightConstraint { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// The copy is a separate pooled instance. The delegate objects are passed by reference, so
        /// the original and the clone share the same callbacks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override AddCapturableEvent Clone()
        {
            // The arguments follow GetEvent's parameter order, not the order the properties are
            // declared in: the trigger volume's owner, name, radius and height come before Filter,
            // OnEnter and OnExit.
            return GetEvent(CapturableEntity, CaptureTime, CaptureReversalTime, DecayTime, DeactivateOnCapture,
                OnCaptured, TriggerVolumeOwner, TriggerVolumeName, Radius, HeightConstraint, Filter, OnEnter,
                OnExit);
        }

        /// <summary>
        /// Because this method is internal, only code in this assembly can create the event. The
        /// external API reaches it through whatever wraps this call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static AddCapturableEvent GetEvent(Entity<Sim> capturableEntity,
                                                    Real captureTime,
                                                    Real captureReversalTime,
                                                    Real decayTime,
                                                    bool deactivateOnCapture,
                                                    IUnparameterizedActionDelegate onCaptured,
                                                    Entity<Sim> triggerVolumeOwner,
                                                    String triggerVolumeName,
                                                    Real radius,
                                                    HeightConstraint heightConstraint,
                                                    IParameterizedPredicateDelegate<Entity<Sim>> filter,
                                                    IParameterizedActionDelegate<Entity<Sim>> onEnter,
                                                    IParameterizedActionDelegate<Entity<Sim>> onExit)
        {
            AddCapturableEvent toReturn = CarbonPool<AddCapturableEvent>.Reserve();
            // A pooled instance may still hold another event's base state, so Clear runs before
            // any property is assigned.
            toReturn.Clear();
            toReturn.CapturableEntity = capturableEntity;
            toReturn.CaptureTime = captureTime;
            toReturn.CaptureReversalTime = captureReversalTime;
            toReturn.DecayTime = decayTime;
            toReturn.DeactivateOnCapture = deactivateOnCapture;
            toReturn.OnCaptured = onCaptured;
            toReturn.Filter = filter;
            toReturn.OnEnter = onEnter;
            toReturn.OnExit = onExit;
            toReturn.TriggerVolumeOwner = triggerVolumeOwner;
            toReturn.TriggerVolumeName = triggerVolumeName;
            toReturn.Radius = radius;
            toReturn.HeightConstraint = heightConstraint;
            return toReturn;
        }

        /// <summary>
        /// Releasing the event leaves all thirteen properties as they are. The next GetEvent
        /// overwrites each of them, so no reset is needed here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
        }
    }
}
