/*
 * Serializable simulation command that kills a list of entities on behalf of its owner. Setup
 * appends entities to a collection allocated once in the constructor, and Execute posts one kill
 * request for each entity that is not yet dead. Both validators require only a non-empty list.
 * Serialization writes and reads the list as an entity collection, and the checksum combines the
 * type's name hash with the list's checksum.
 */
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Simulation.Commands;

namespace Carbon.Simulation
{
#pragma warning disable 0612
    public sealed class KillEntityCommand : SimCommandBase<KillEntityCommand>
    {
        public readonly Collection<Entity<Sim>> EntitiesToKill;

        /// <summary>
        /// Must only be used by serialization!
        /// </summary>
        [System.Obsolete("MUST ONLY BE USED BY SERIALIZATION!")]
        public KillEntityCommand()
        {
            EntitiesToKill = new Collection<Entity<Sim>>(300);
        }

        public void Setup(Collection<Entity<Sim>> entitiesToKill)
        {
            // Appends rather than replaces, so calling Setup twice sends both lists.
            EntitiesToKill.AddRange(entitiesToKill);
        }

        public override void Execute(SimulationBase sim)
        {
            foreach (var e in EntitiesToKill)
            {
                // Dead entities are skipped; for example, with three listed entities of which one
                // is already dead, two kill requests are posted, each naming the owner in both
                // remaining arguments.
                if (!EntityLifetimeHelper.IsEntityDead(e))
                {
                    sim.Post(TriggerEntityKillRequestEvent.GetEvent(e, Owner, Owner));
                }
            }
        }

        public override bool ValidateSim(EntitySystem<Sim> againstEntities)
        {
            return Validate();
        }
        
        public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap)
        {
            return Validate();
        }

        private bool Validate()
        {
            return  true
                && EntitiesToKill != null
                && EntitiesToKill.Count > 0;
        }

        protected override void OnRead(BinaryStreamReader reader)
        {
            reader.ReadEntityCollection<Sim>(EntitiesToKill);
        }

        protected override void OnWrite(BinaryStreamWriter writer)
        {
            writer.WriteEntityCollection(EntitiesToKill);
        }

        protected override int OnGetChecksum()
        {
            return Checksum.Combine(ReflectionTypeHelpers.GetType<KillEntityCommand>.kFullNameHashCode,
                                    EntitiesToKill.GetChecksum());
        }
    }
}
