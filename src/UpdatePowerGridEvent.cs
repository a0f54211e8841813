using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Grid;

namespace Carbon.Simulation
{
    /// <remarks>
    ///     This is a Carbon <i>internal event.</i>
    /// </remarks>
    public class UpdatePowerGridEvent : SynchronousEvent<UpdatePowerGridEvent>
    {
        /// <summary>
        ///     The entity that provides the power grid.
        /// </summary>
        public Entity<Sim> PowerGridProviderEntity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mPowerGridProviderEntity;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mPowerGridProviderEntity = value;
        }

        Entity<Sim> mPowerGridProviderEntity;

        public TransactionOperator Operation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mOperation;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mOperation = value;
        }

        TransactionOperator mOperation;

        /// <summary>
        ///     Factory method for getting actual instances at runtime.
        /// </summary>
        /// <returns>
        ///     The newly created <see cref="UpdatePowerGridEvent" />.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UpdatePowerGridEvent GetEvent(Entity<Sim> powerGridProviderEntity, TransactionOperator operation)
        {
            // Takes an instance from the event pool; both properties are overwritten here, so
            // nothing needs resetting on release.
            var ev = GetEvent();
            ev.PowerGridProviderEntity = powerGridProviderEntity;
            ev.Operation = operation;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
        }
    }
}
