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
        public enum QuitReason
        {
            PlayerQuit,
            Disconnected
        }

        public QuitReason Reason { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [Obsolete("MUST ONLY BE USED BY SERIALIZATION!")]
        public PlayerQuitCommand() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(QuitReason reason)
        {
            Reason = reason;
        }

        #region Overrides

        /// <summary>
        /// Executes the action overriden by concrete subclasses to define what behavior the action should perform.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Execute(SimulationBase sim)
        {
            // The quitting player is formatted into the log before the event is raised, so the log
            // names the player even if event handling fails.
            Log.Debug($"PlayerQuitCommand for player {Owner} ({Reason}).");

            // Quitting is carried by an event rather than done directly, so every listener reacts
            // within the same sim step.
            sim.Post(CommanderQuitEvent<Sim>.GetEvent(Owner));
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidateSim(EntitySystem<Sim> againstEntities)
        {
            // The command is valid only while the quitting entity still resolves in the sim's
            // entity system.
            return againstEntities.LookupEntity(Owner);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Boolean ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap)
        {
            // The quitting sim entity must map into a presentation entity.
            return entityMap[Owner].IsValid;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnWrite(BinaryStreamWriter writer)
        {
            // The write and read order must match exactly, or the command stream goes out of line.
            writer.WriteEnum(Reason);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRead(BinaryStreamReader reader)
        {
            Reason = reader.ReadEnum<QuitReason>();
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Int32 OnGetChecksum()
        {
            // The owner is in the base checksum; only the reason is added here, so two quit
            // commands of the same player for the same reason give the same value.
            return Checksum.Combine(ReflectionTypeHelpers.GetType<PlayerQuitCommand>.kFullNameHashCode, (int)Reason);
        }

        #endregion
    }
}
