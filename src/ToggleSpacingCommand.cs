/*
 * Simulation command with no payload that, when executed, posts a ToggleSpacingEvent for the
 * command's owner. Because it carries no data, serialization writes and reads nothing, and the
 * checksum is the type name's hash alone.
 */
using System;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.IO;
using Carbon.Core.IO.Streams;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
    public sealed class ToggleSpacingCommand : SimCommandBase<ToggleSpacingCommand>
    {
        //--------------------------------------CONSTRUCTORS------------------------------------

        [Obsolete("MUST ONLY BE USED BY SERIALIZATION!")]
        public ToggleSpacingCommand() { }

        //--------------------------------------PUBLIC METHODS--------------------------------------

        public override void Execute(SimulationBase sim)
        {
            sim.Post(ToggleSpacingEvent.GetEvent(Owner));
        }

        public override bool ValidateSim(EntitySystem<Sim> againstEntities)
        {
            // Sim validation only requires the owner entity to be valid.
            return Owner.IsValid;
        }

        public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap)
        {
            // Pres validation requires the owner to map to a valid presentation entity; the
            // interaction provider is not consulted.
            if (!entityMap[Owner].IsValid)
                return false;

            return true;
        }

        //--------------------------------------PROTECTED METHODS-------------------------------

        protected override void OnWrite(BinaryStreamWriter writer)
        {
        }

        protected override void OnRead(BinaryStreamReader reader)
        {
        }

        protected override int OnGetChecksum()
        {
            return ReflectionTypeHelpers.GetType<ToggleSpacingCommand>.kFullNameHashCode;
        }
    }
}
