/*
 * Command that turns autocast of one ability on or off for a set of caster entities. Setup copies
 * the casters into the command's own collection. ValidateSim and ValidatePres require every caster
 * to be valid. OnWrite and OnRead carry the ability ID, the casters and the flag, and Execute
 * posts one SetAbilityAutocastStateEvent per caster.
 */
using System.Runtime.CompilerServices;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;

namespace Carbon.Simulation
{
    /// <summary>
    /// A command to toggle Autocast mode.
    /// </summary>
    public sealed class ToggleAutocastAbilityCommand : SimCommandBase<ToggleAutocastAbilityCommand>
    {
        /// <summary>
        /// Leaves fields at their defaults and the caster collection empty, so Setup or OnRead must
        /// fill it.
        /// </summary>
        [System.Obsolete("MUST ONLY BE USED BY SERIALIZATION!")]
        public ToggleAutocastAbilityCommand() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(AbilityAttributes ability, Collection<Entity<Sim>> casterEntities, bool activateAutocast)
        {
            // Only the ability ID is stored; Execute resolves the attributes again from the
            // attribute database.
            AbilityID = ability.ID;
            ActivateAutocast = activateAutocast;

            // Clearing first lets a command instance be set up again without keeping earlier
            // casters. The caller's collection is copied, not kept, so later changes to it do not
            // affect the command.
            CasterEntities.Clear();
            CasterEntities.AddRange(casterEntities);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidateSim(EntitySystem<Sim> againstEntities)
        {
            // The first invalid caster rejects the whole command. An empty caster list passes.
            foreach (var caster in CasterEntities)
            {
                if (!caster.SelfValidate(againstEntities))
                {
                    return false;
                }
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap)
        {
            foreach (var sim in this.CasterEntities)
            {
                // A caster with no presentation mapping rejects the command, as does one that
                // fails validation after mapping.
                if (!entityMap.FindMapping(sim, out var entity))
                {
                    return false;
                }

                if (!entity.SelfValidate(againstEntities))
                {
                    return false;
                }
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Execute(SimulationBase sim)
        {
            // Each caster gets its own autocast request; the ability's handler finds the matching
            // ability on the caster and skips casters that lack it.
            var ability = sim.AttributeDB.GetObject<AbilityAttributes>(AbilityID);
            foreach (var casterEntity in CasterEntities)
            {
                sim.Post(SetAbilityAutocastStateEvent.GetEvent(casterEntity, ability, ActivateAutocast));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnWrite(BinaryStreamWriter writer)
        {
            // Order here must match OnRead: ability ID, caster collection, then flag.
            writer.Write(AbilityID);
            writer.WriteEntityCollection(CasterEntities);
            writer.WriteValue(ActivateAutocast);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnRead(BinaryStreamReader reader)
        {
            AbilityID = reader.Read<Attributes.Suid>();
            // Reads into the existing readonly collection instead of replacing it.
            reader.ReadEntityCollection(CasterEntities);

            ActivateAutocast = reader.ReadValue<bool>();
        }

        /// <summary>
        /// Readonly, so the same instance is reused across Setup and OnRead calls.
        /// </summary>
        public readonly Collection<Entity<Sim>> CasterEntities = new Collection<Entity<Sim>>();

        public Attributes.Suid AbilityID { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public bool ActivateAutocast { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override int OnGetChecksum()
        {
            // Only the casters feed the checksum. The ability ID and the flag do not.
            return CasterEntities.GetChecksum();
        }
    }
}
