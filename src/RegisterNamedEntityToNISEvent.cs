/*
 * Pairs a name string with an entity as an external event. GetEvent(variableName,
 * registrationObject) stores them as EntityName and Entity, both with private setters. Clone
 * passes them back in that same order before copying the base event parameters.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class RegisterNamedEntityToNISEvent : 
        ExternalEvent<RegisterNamedEntityToNISEvent>
    {
        public string EntityName { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; 
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; }

        public Core.Entities.Entity<Sim> Entity { 
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; 
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set; }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RegisterNamedEntityToNISEvent Clone()
        {
            RegisterNamedEntityToNISEvent clone = GetEvent(
                EntityName,
                Entity);
            clone.CopyBaseParametersFrom(this);
            return clone;
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RegisterNamedEntityToNISEvent GetEvent(
            string variableName,
            Core.Entities.Entity<Sim> registrationObject)
        {
            // The parameterless GetEvent comes from ExternalEvent and sets neither property here;
            // this overload adds the payload, so an event taken through the bare call has
            // EntityName and Entity left unset by this code.
            RegisterNamedEntityToNISEvent ev = GetEvent();

            ev.EntityName = variableName;
            ev.Entity = registrationObject;

            return ev;
        }

        //-------------------------------------------------------------------------------------------------
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
        }
    }
}
