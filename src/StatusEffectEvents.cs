/*
 * Defines two pooled events about status effects on an entity: a synchronous request to modify an
 * entity's status effect, and an external notification that a status effect trigger fired. Each
 * event is filled through a static GetEvent, which reserves a pooled instance and sets all three
 * properties. OnEventReleased returns the properties to fixed defaults, so a reused instance
 * carries nothing over from its last use.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ModifyEntityStatusEffectEvent<TEntity> : SynchronousEvent<ModifyEntityStatusEffectEvent<TEntity>> where TEntity : EntityType
    {
        public Entity<TEntity> Entity { get; private set; }
        public StatusEffectAttributes Attributes { get; private set; }
        public ModificationOperation StatusEffectModification { get; private set; }

        /// <summary>
        /// Because the properties have private setters, these three values can only be set here or
        /// when the event is released.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ModifyEntityStatusEffectEvent<TEntity> GetEvent(Entity<TEntity> entity, StatusEffectAttributes attributes, ModificationOperation statusEffectModification)
        {
            ModifyEntityStatusEffectEvent<TEntity> eventInstance = Reserve();

            eventInstance.Entity                       = entity;
            eventInstance.Attributes                   = attributes;
            eventInstance.StatusEffectModification     = statusEffectModification;

            return eventInstance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Entity                         = null;
            Attributes                     = null;
            StatusEffectModification       = ModificationOperation.Add | ModificationOperation.ReplaceIfExists;
        }
    }
    
    public sealed class StatusEffectTriggerEvent<TEntity> : ExternalEvent<StatusEffectTriggerEvent<TEntity>> where TEntity : EntityType
    {
        public Entity<TEntity> Entity { get; private set; }
        public StatusEffectAttributes Attributes { get; private set; }
        public StatusEffectTriggerEventID TriggerID { get; private set; }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        static StatusEffectTriggerEvent()
        {
        }

        /// <summary>
        /// Builds a copy in another pooled instance by copying the three values; Attributes is
        /// shared by reference with the original, not duplicated.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override StatusEffectTriggerEvent<TEntity> Clone()
        {
            StatusEffectTriggerEvent<TEntity> statusEffectClone = Reserve<StatusEffectTriggerEvent<TEntity>>();

            statusEffectClone.Entity       = Entity;
            statusEffectClone.Attributes   = Attributes;
            statusEffectClone.TriggerID    = TriggerID;

            return statusEffectClone;
        }

        /// <summary>
        /// Works like the modify event's GetEvent: the caller gets a reserved instance with all
        /// three properties overwritten, so stale values from an earlier use of the pooled instance
        /// do not carry over.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static StatusEffectTriggerEvent<TEntity> GetEvent(Entity<TEntity> entity, StatusEffectAttributes attributes, StatusEffectTriggerEventID triggerID)
        {
            StatusEffectTriggerEvent<TEntity> eventInstance = Reserve();

            eventInstance.Entity       = entity;
            eventInstance.Attributes   = attributes;
            eventInstance.TriggerID    = triggerID;

            return eventInstance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Entity         = null;
            Attributes     = null;
            // Reset to the stack-added trigger when returned to the pool.
            TriggerID      = StatusEffectTriggerEventID.OnStackAdded;
        }
    }
}
