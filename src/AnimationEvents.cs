/*
 * Three pooled external events that carry an animation parameter change for a target entity: one
 * carries an integer value, one a boolean, and one only a parameter name, for a trigger. Each
 * class follows the same cycle. GetEvent fills an instance, Clone builds another through GetEvent
 * with the same values, and OnEventReleased resets every field GetEvent sets. The classes share no
 * fields, and none depends on another.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Carries an integer value for the named parameter on TargetEntity.
    /// </summary>
    public sealed class SetAnimationIntEvent : ExternalEvent<SetAnimationIntEvent>
    {
        private string parameterName;

        private int value;

        /// <summary>
        /// C# runs a static constructor once, before the class is first used, so both setup calls
        /// happen before any GetEvent call on this type.
        /// </summary>
        static SetAnimationIntEvent()
        {
            InitialiseEventPool();
            EnableFilterCheck();
        }

        public Entity<Sim> TargetEntity { get; private set; }

        public string ParameterName
        {
            get => parameterName;
            private set => parameterName = value;
        }

        public int Value
        {
            get => value;
            private set => this.value = value;
        }

        /// <summary>
        /// The copy goes through GetEvent, so it takes the same pooled-or-new path as any other
        /// instance and gets the same three values.
        /// </summary>
        public override SetAnimationIntEvent Clone()
        {
            return GetEvent(TargetEntity, ParameterName, Value);
        }

        public static SetAnimationIntEvent GetEvent(Entity<Sim> targetEntity, string parameterName, int value)
        {
            // When CheckCanUseCachedEvent is false, a new object is built with an initializer.
            // Otherwise RequestNewEvent supplies the instance, and all three fields are written
            // below, so none keeps an earlier value.
            if (!CheckCanUseCachedEvent())
                return new SetAnimationIntEvent { TargetEntity = targetEntity, ParameterName = parameterName, Value = value };

            SetAnimationIntEvent evt = RequestNewEvent();
            evt.TargetEntity = targetEntity;
            evt.ParameterName = parameterName;
            evt.Value = value;

            return evt;
        }

        /// <summary>
        /// Resets every field, so a released instance holds a null name, a Value of zero and a
        /// default entity.
        /// </summary>
        protected override void OnEventReleased()
        {
            TargetEntity = default;
            ParameterName = default;
            Value = default;
        }
    }
    
    /// <summary>
    /// Same cycle as the integer event, but after release Value reads false.
    /// </summary>
    public sealed class SetAnimationBoolEvent : ExternalEvent<SetAnimationBoolEvent>
    {
        private string parameterName;

        private bool value;

        static SetAnimationBoolEvent()
        {
            InitialiseEventPool();
            EnableFilterCheck();
        }

        public Entity<Sim> TargetEntity { get; private set; }

        public string ParameterName
        {
            get => parameterName;
            private set => parameterName = value;
        }

        public bool Value
        {
            get => value;
            private set => this.value = value;
        }

        public override SetAnimationBoolEvent Clone()
        {
            return GetEvent(TargetEntity, ParameterName, Value);
        }

        public static SetAnimationBoolEvent GetEvent(Entity<Sim> targetEntity, string parameterName, bool value)
        {
            if (!CheckCanUseCachedEvent())
                return new SetAnimationBoolEvent { TargetEntity = targetEntity, ParameterName = parameterName, Value = value };

            SetAnimationBoolEvent evt = RequestNewEvent();
            evt.TargetEntity = targetEntity;
            evt.ParameterName = parameterName;
            evt.Value = value;

            return evt;
        }

        protected override void OnEventReleased()
        {
            TargetEntity = default;
            ParameterName = default;
            Value = default;
        }
    }
    
    /// <summary>
    /// A trigger carries no value, so GetEvent, Clone and OnEventReleased handle only the target
    /// entity and the parameter name.
    /// </summary>
    public sealed class SetAnimationTriggerEvent : ExternalEvent<SetAnimationTriggerEvent>
    {
        private string parameterName;

        static SetAnimationTriggerEvent()
        {
            InitialiseEventPool();
            EnableFilterCheck();
        }

        public Entity<Sim> TargetEntity { get; private set; }

        public string ParameterName
        {
            get => parameterName;
            private set => parameterName = value;
        }

        public override SetAnimationTriggerEvent Clone()
        {
            return GetEvent(TargetEntity, ParameterName);
        }

        public static SetAnimationTriggerEvent GetEvent(Entity<Sim> targetEntity, string parameterName)
        {
            if (!CheckCanUseCachedEvent())
                return new SetAnimationTriggerEvent { TargetEntity = targetEntity, ParameterName = parameterName };

            SetAnimationTriggerEvent evt = RequestNewEvent();
            evt.TargetEntity = targetEntity;
            evt.ParameterName = parameterName;

            return evt;
        }

        protected override void OnEventReleased()
        {
            TargetEntity = default;
            ParameterName = default;
        }
    }
}
