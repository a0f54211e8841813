/*
 * A player command that, when executed, posts a RequestCompleteNISPlaybackEvent carrying the
 * command's Owner and its NISSkipped flag. Setup stores the flag, and OnWrite and OnRead carry it
 * as a single flag in the stream. Both validations accept the command whenever Owner is valid.
 */
namespace Carbon.Simulation
{
    using Carbon.Core.Entities;
    using Carbon.Core.IO.Streams;
    using Carbon.Core.Numerics.Q64;
    using Carbon.Simulation.Data;
    using System.Runtime.CompilerServices;
    using Carbon.Simulation.Commands;
    using Carbon.Core.PlayerCommands;
    using Carbon.Core.Collections;

    public sealed class RequestCompleteNISPlaybackCommand : SimCommandBase<RequestCompleteNISPlaybackCommand>
    {
        public bool NISSkipped { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Execute(SimulationBase sim)
        {
            sim.Post(RequestCompleteNISPlaybackEvent.GetEvent(Owner, NISSkipped));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(bool NISSkipped)
        {
            // The parameter shares the property's name, so this. is needed to assign the property.
            this.NISSkipped = NISSkipped;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidatePres<TPresEntity>(
            EntitySystem<TPresEntity> againstEntities, 
            ICommanderInteractionProvider<TPresEntity> allowedInteractions, 
            EntityMap<Sim, TPresEntity> entityMap)
        {
            return this.Owner.IsValid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidateSim(EntitySystem<Sim> againstEntities)
        {
            return this.Owner.IsValid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRead(BinaryStreamReader reader)
        {
            // Reads back exactly what OnWrite writes, one flag; a field added to either side must
            // be added to the other in the same order.
            NISSkipped = reader.ReadFlag();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnWrite(BinaryStreamWriter writer)
        {
            writer.WriteFlag(NISSkipped);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override int OnGetChecksum()
        {
            // Returns 0, so NISSkipped adds nothing to the checksum.
            return default;
        }
    }
}
