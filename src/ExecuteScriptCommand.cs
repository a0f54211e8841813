/*
 * Simulation command that carries a script text; executing it posts an ExecuteScriptEvent with
 * that text along with the name ExecuteScriptCommand. Both validation sides pass only for commands
 * without an owner commander, and the script travels as one string in the stream.
 */
using Carbon.Core.IO.Streams;
using Carbon.Core.Log;
using Carbon.Core.Entities;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Commands;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class ExecuteScriptCommand : SimCommandBase<ExecuteScriptCommand>
    {
        public string ScriptToRun { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// Called by the factory after the command leaves its pool.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(string scriptToRun)
        {
            ScriptToRun = scriptToRun;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Execute(SimulationBase sim)
        {
            // A script host listening for the event runs the text; the controller returns the command
            // to its pool after it has run.
            sim.Post(ExecuteScriptEvent.GetEvent(ScriptToRun, nameof(ExecuteScriptCommand)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidateSim(EntitySystem<Sim> againstEntities)
        {
            return Validate();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, 
                                                       ICommanderInteractionProvider<TPresEntity> allowedInteractions,
                                                       EntityMap<Sim, TPresEntity> entityMap)
        {
            return Validate();
        }

        /// <summary>
        /// Shared by ValidateSim and ValidatePres: true only when Owner equals
        /// Entity&lt;Sim&gt;.Invalid, so a command issued on behalf of a commander fails
        /// validation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool Validate()
        {
            return Owner == Entity<Sim>.Invalid;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRead(BinaryStreamReader reader)
        {
            // Mirrors OnWrite: a single string, read back into ScriptToRun.
            ScriptToRun = reader.ReadString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnWrite(BinaryStreamWriter writer)
        {
            writer.Write(ScriptToRun);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override int OnGetChecksum()
        {
            return 0;
        }
    }
}
