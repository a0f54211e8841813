/*
 * Command that asks the simulation to cancel one queued production item on a producer entity. A
 * caller fills it with Setup, and peers check it with ValidateSim or ValidatePres. It travels
 * through OnWrite and OnRead. Execute then turns it into a CancelProductionItemRequestEvent posted
 * to the simulation.
 */
using System.Runtime.CompilerServices;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using Carbon.Core.Entities;
using Carbon.Core.Entities.GenericECS;
using Carbon.Core.IO.Serialization;
using Carbon.Core.IO.Streams;
using Carbon.Core.Resources;
using Carbon.Core.Resources.Serialization;
using Carbon.Attributes;

namespace Carbon.Simulation
{
    /// <summary>
    /// Cancels an on-going production with the given entity.
    /// </summary>
    public sealed class CancelProductionCommand : SimCommandBase<CancelProductionCommand>
    {
        /// <summary>
        /// Leaves every field at its default, so Setup or OnRead must run before the command is
        /// used.
        /// </summary>
        [System.Obsolete("MUST ONLY BE USED BY SERIALIZATION!")]
        public CancelProductionCommand() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(Entity<Sim> producer, int itemID, Tag tag)
        {
            ProducerEntity = producer;
            ItemID = itemID;
            // Only the tag's ID is kept, so the command carries a serializable value and Execute
            // looks the tag up again.
            QueueTagID = tag.ID;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Execute(SimulationBase sim)
        {
            // Resolves the tag by its ID, which must exist in the attribute database on every peer.
            var queueTag = sim.AttributeDB.GetObject<Tag>(QueueTagID);
            var cancelRequest = CancelProductionItemRequestEvent.GetEvent(ProducerEntity, ItemID, queueTag);
            // GetEvent can return null; in that case nothing is posted and the command has no
            // effect.
            if (cancelRequest != null)
            {
                sim.Post(cancelRequest);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidateSim(EntitySystem<Sim> againstEntities)
        {
            return ProducerEntity.SelfValidate(againstEntities);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap)
        {
            // The producer is a simulation entity. Without a mapping into the presentation entity
            // system the command is rejected before any validation runs.
            if (!entityMap.FindMapping(ProducerEntity, out var mappedProducerEntity))
            {
                return false;
            }

            return mappedProducerEntity.SelfValidate(againstEntities);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnWrite(BinaryStreamWriter writer)
        {
            // Field order here must match OnRead exactly: entity, item ID, tag ID. A mismatch
            // would misread every field after the first.
            writer.WriteEntity(ProducerEntity);
            writer.WriteValue(ItemID);
            writer.Write(QueueTagID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnRead(BinaryStreamReader reader)
        {
            ProducerEntity = reader.ReadEntity<Sim>();
            ItemID = reader.ReadValue<int>();
            QueueTagID = reader.Read<Suid>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override int OnGetChecksum()
        {
            // Only the producer feeds the checksum, so two commands that differ only in item or
            // tag give the same value.
            return ProducerEntity.GetHashCode();
        }

        public Entity<Sim> ProducerEntity;
        public int ItemID;
        public Suid QueueTagID;
    }
}
