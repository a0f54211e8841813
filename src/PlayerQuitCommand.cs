using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.IO.Streams;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    /// <summary>
    /// Raised if the player quits the match by forfeit or disconnecting from us.
    /// </summary>
    public sealed class PlayerQuitCommand : SimCommandBase<PlayerQuitCommand>
    {
        #region Overrides

        /// <summary>
        /// Executes the action overriden by concrete subclasses to define what behavior the action should perform.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Execute(SimulationBase sim)
        {
            // Data is formatted into the log before the event is raised, so the log names the
            // player even if event handling fails.
            this.LogPlayerCommand($"PlayerQuitCommand for player {Data}.");

            // Quitting is carried by an event rather than done directly, so every listener reacts
            // within the same sim step.
            CommanderQuitEvent<Sim>.GetEvent(Data.Entity).Raise(sim.Events);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidateSim(EntitySystem<Sim> againstEntities)
        {
            // The command is valid only while the quitting entity still resolves in the sim's
            // entity system.
            return againstEntities.LookupEntity(Data.Entity);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Boolean ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap)
        {
            // Data is remapped from sim entities into presentation entities before the interaction
            // rules are checked.
            return ValidatePresEntityData(entityMap.RemapInto(Data, againstEntities), allowedInteractions);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnWrite(BinaryStreamWriter writer)
        {
            // The write and read order of Data must match exactly, or the command stream goes out
            // of line.
            writer.Write(Data);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRead(BinaryStreamReader reader)
        {
            reader.Read(ref Data);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Int32 OnGetChecksum()
        {
            // Only Data goes into the checksum, so two quit commands for the same entity give the
            // same value.
            return Data.GetChecksum();
        }

        #endregion
    }
}
