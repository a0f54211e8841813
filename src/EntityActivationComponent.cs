/*
 * Holds the activation state of one entity: the attributes it was set up from, how many times it
 * has activated, a time value, and one action record each for activation and deactivation.
 * Components come from a pool. The Reserve overload that takes attributes fills every field of a
 * reused object, and releasing the object back to the pool clears the count and the time before
 * the base release runs.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Carbon.Core;

namespace Carbon.Simulation
{
    public sealed partial class EntityActivationComponent : PooledComponentBase<Sim, EntityActivationComponent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityActivationComponent Reserve(EntityActivationAttributes attributes)
        {
            EntityActivationComponent component = Reserve();
            component.Attributes = attributes;
            component.ActivationCount = 0;
            // kInvalidActivationTime is the smallest Real and marks that no time has been stored
            // yet. The processor overwrites it with its effective time whenever a requirement
            // check fails.
            component.ActivationTime = kInvalidActivationTime;
            component.OnActivationActionRecord = new StatelessEventTriggerActionRecord();
            component.OnDeactivationActionRecord = new StatelessEventTriggerActionRecord();

            return component;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            ActivationCount = 0;
            ActivationTime = kInvalidActivationTime;

            base.OnPoolObjectReleased();
        }

        #region Fields and Constants
        public EntityActivationAttributes Attributes;
        public int ActivationCount;
        public Real ActivationTime;
        static readonly Real kInvalidActivationTime = Real.MinValue;

        public StatelessEventTriggerActionRecord OnActivationActionRecord;
        public StatelessEventTriggerActionRecord OnDeactivationActionRecord;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static EntityActivationComponent()
        {
            RegisterBropertyActions();
        }

        // Filled in by the generated part of this class where there is one; otherwise the call is dropped.
        static partial void RegisterBropertyActions();
        #endregion
    }
}
