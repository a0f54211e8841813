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

    /// <summary>
    /// Player command that ends cutscene playback for the issuing commander. NISSkipped is the only
    /// payload, and it goes over the wire as a single flag.
    /// </summary>
    public sealed class RequestCompleteNISPlaybackCommand : SimCommandBase<RequestCompleteNISPlaybackCommand>
    {
        public bool NISSkipped { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Execute(SimulationBase sim)
        {
            var player = sim.GetObserverOrDefaultForPlayerCommand(Commander);

            // The options are disposed when Execute returns, so the NISState assigned below is in
            // place only for the ExecuteNIS call that follows.
            using var pipelineOptions = sim.GetPipelineOptions();
            // SkipRequested is always true here, whatever NISSkipped holds; the skip choice itself
            // reaches ExecuteNIS as a separate argument.
            pipelineOptions.DataObject = new NISState
            { 
                SpawnedViewModels = [], 
                TransitionDuration = Real.Zero, 
                SkipRequested = true 
            };

            NISUtilities.ExecuteNIS(sim, player, NISSkipped);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(bool NISSkipped)
        {
            this.NISSkipped = NISSkipped;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidatePres<TPresEntity>(
            EntitySystem<TPresEntity> againstEntities, 
            ICommanderInteractionProvider<TPresEntity> allowedInteractions, 
            EntityMap<Sim, TPresEntity> entityMap)
        {
            // Both validators accept any command that has a commander; the flag itself is never
            // checked.
            return this.Commander != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidateSim(EntitySystem<Sim> againstEntities)
        {
            return this.Commander != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRead(BinaryStreamReader reader)
        {
            // Must read exactly what OnWrite writes, in the same order, or the command stream
            // desyncs.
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
            return default;
        }
    }
}
