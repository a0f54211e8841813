using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Collections;
using Carbon.Core.Grid;

namespace Carbon.Simulation
{
    /// <remarks>
    ///     This is a Carbon <i>external event</i>.
    /// </remarks>
    public sealed class UpdatePowerGridViewEvent : ExternalEvent<UpdatePowerGridViewEvent>
    {
        /// <summary>
        /// Sets IsStatic once for the event type, before any instance is handed out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static UpdatePowerGridViewEvent() => IsStatic = true;

        /// <summary>
        ///     The entity that was used to update the power grid.
        /// </summary>
        public Entity<Sim> Commander
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mCommander;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mCommander = value;
        }

        Entity<Sim> mCommander;

        /// <summary>
        ///     The cells that were modified with the driving entity
        /// </summary>
        public readonly Collection<GridCellID> PoweredCells;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UpdatePowerGridViewEvent()
        {
            PoweredCells = new Collection<GridCellID>();
        }

        /// <summary>
        ///     Signifies if the cells have been powered or unpowered.
        /// </summary>
        public TransactionOperator Operation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mOperation;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => mOperation = value;
        }

        TransactionOperator mOperation;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override UpdatePowerGridViewEvent Clone()
        {
            // The clone is a fresh pooled event with the cells copied into its own collection, so
            // releasing the original does not empty the clone.
            var ev = GetEvent(Commander, PoweredCells, Operation);
            return ev;
        }

        /// <summary>
        ///     Factory method for getting actual instances at runtime.
        /// </summary>
        /// <returns>
        ///     The newly created <see cref="UpdatePowerGridViewEvent" />.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static UpdatePowerGridViewEvent GetEvent(
            Entity<Sim> commander,
            Collection<GridCellID> poweredCells,
            TransactionOperator operation)
        {
            var ev = GetEvent();
            ev.Commander = commander;
            ev.Operation = operation;
            // Cells are appended, not assigned, so this relies on the pooled event's collection
            // having been cleared on its last release.
            ev.PoweredCells.AddRange(poweredCells);
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Clears the cells so the next GetEvent starts from an empty collection; Operation is
            // left as it was, and GetEvent always overwrites it.
            PoweredCells.Clear();
            Commander = default(Entity<Sim>);
        }
    }
}
