/*
 * Serializable command that asks to swap the commander in slot 0 with the one in another slot. It
 * does this by posting a SwapSlotEvent into the simulation. Its slot travels as a single Int32 and
 * is also folded into the checksum.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    /// <summary>
    /// Moves the slot-0 commander to HightlightSlot; the controller creates it after a commander
    /// swap was requested for slot 0. Its SwapSlotEvent is handled by PlayerSlotManager.
    /// </summary>
    public sealed class InternalSlotSwap : SimCommandBase<InternalSlotSwap>
    {
        public int HightlightSlot;

        public override void Execute(SimulationBase sim)
        {
            // Both entities are None because the swap is described only by the two slot numbers.
            SwapSlotEvent ev = SwapSlotEvent.GetEvent(Entity<Sim>.None, Entity<Sim>.None);
            ev.OldSlot = 0;
            ev.NewSlot = HightlightSlot;
            sim.Post(ev);
        }

        /// <summary>
        /// Simulation and presentation validation apply the same rule: any slot from zero up
        /// passes, and only a negative slot is rejected.
        /// </summary>
        public override bool ValidateSim(EntitySystem<Sim> againstEntities)
        {
            return HightlightSlot >= 0;
        }

        public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap)
        {
            return HightlightSlot >= 0;
        }

        protected override int OnGetChecksum()
        {
            // The full type-name hash keeps a different command with the same slot value from
            // producing the same checksum.
            return Checksum.Combine(ReflectionTypeHelpers.GetType<InternalSlotSwap>.kFullNameHashCode, HightlightSlot);
        }

        protected override void OnWrite(BinaryStreamWriter writer)
        {
            // OnRead must read exactly the one Int32 written here, in the same order, or the
            // stream falls out of step.
            writer.WriteInt32(HightlightSlot);
        }

        protected override void OnRead(BinaryStreamReader reader)
        {
            HightlightSlot = reader.ReadInt32();
        }
    }
}
