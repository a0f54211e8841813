/*
 * Carries a request that one or more casters use an ability against a list of targets, together
 * with how the resulting order joins each caster's queue. Setup copies the ability's id and the
 * given casters and targets into the command's own collections. The two Validate methods reject
 * the command when it has no caster, when any caster is unknown or, for presentation, when any
 * caster is not controllable by the commander. Execute resolves the id back to attributes and
 * posts one EnqueueAbilityOrderEvent. OnWrite and OnRead use the same field order, and the
 * checksum covers the same four values.
 */
using System;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using Debug = System.Diagnostics.Debug;

namespace Carbon.Simulation
{
    public sealed class AbilityCommand : SimCommandBase<AbilityCommand>
    {
        /// <summary>
        /// The id of the ability that was commanded to be activated
        /// </summary>
        public Suid AbilityID { get; private set; }

        /// <summary>
        /// The entities performing the ability
        /// </summary>
        public readonly Collection<Entity<Sim>> CasterEntities = new Collection<Entity<Sim>>();
        
        /// <summary>
        /// The targets the ability was activated against
        /// </summary>
        public readonly Collection<Target<Sim>> Targets = new Collection<Target<Sim>>();

        /// <summary>
        /// How the command is executed in the queue
        /// </summary>
        public OrderQueueOption QueueOption { get; private set; }
        #region Methods
        
        /// <summary>
        /// Elements are copied one by one, so the caller may reuse or clear its own collections
        /// afterwards; ability must not be null, since its Id is read at once.
        /// </summary>
        public void Setup(AbilityAttributes ability, Collection<Entity<Sim>> casterEntities, Collection<Target<Sim>> targets, OrderQueueOption queueOption)
        {
            AbilityID                 = ability.Id;
            CasterEntities.Clear(casterEntities.Count);
            foreach (var casterEntity in casterEntities)
            {
                CasterEntities.Add(casterEntity);
            }
            Targets.Clear(targets.Count);
            foreach (var target in targets)
            {
                Targets.Add(target);
            }
            QueueOption               = queueOption;
        }

        /// <summary>
        /// One unknown caster rejects the whole command rather than dropping just that caster.
        /// </summary>
        public override bool ValidateSim(EntitySystem<Sim> againstEntities)
        {
            if (CasterEntities.Count == 0)
            {
                return false;
            }

            foreach (var simEntity in CasterEntities)
            {
                if (!againstEntities.Contains(simEntity))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Both checks run for each caster in turn, and the first caster that fails either one ends
        /// validation with false.
        /// </summary>
        public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap)
        {
            if (CasterEntities.Count == 0)
            {
                return false;
            }

            foreach (var entity in CasterEntities)
            {
                // This version's presentation has no ability component: it checks only that it
                // knows each caster and that the commander may give it orders.
                if (!entityMap.TryGetPresFromSim(entity, out var entityPres))
                {
                    return false;
                }

                if (!allowedInteractions.CommanderCanControl(entityPres))
                {
                    return false;
                }
            }

            return true;
        }

        public override void Execute(SimulationBase sim)
        {
            // The casters take the ability as one order, which AbilityOrdersProcessor queues on
            // each caster that can take it.
            var ability = sim.AttributeDB.GetObject<AbilityAttributes>(AbilityID);
            sim.Post(EnqueueAbilityOrderEvent.GetEvent(Owner, ability, CasterEntities, Targets, QueueOption));

            Debug.WriteLine($"Execute {ability.Name} for {CasterEntities.Count} casters");
        }

        #region Serialization

        /// <summary>
        /// The byte order here is the contract with OnRead: ability id, queue option as a single
        /// byte, casters, then targets. A queue option value above 255 would not survive the byte
        /// cast.
        /// </summary>
        protected override sealed void OnWrite(BinaryStreamWriter writer)
        {
            AbilityID.Write(writer);
            writer.Write((byte)QueueOption);
            
            writer.WriteEntityCollection(CasterEntities);
            WriteTargetCollection(writer, Targets);
        }

        protected override sealed void OnRead(BinaryStreamReader reader)
        {
            AbilityID = Suid.Read(reader);
            QueueOption = (OrderQueueOption)reader.ReadByte();
            
            // When the size read reports no collection, CasterEntities is not cleared and keeps
            // whatever it held before.
            if (reader.ReadCollectionSize(out var collectionSize))
            {
                CasterEntities.Clear(collectionSize);
                for (var i = 0; i < collectionSize; i++)
                {
                    CasterEntities.Add(reader.ReadEntity<Sim>());
                }
            }
            
            ReadTargetCollection(reader, Targets);
        }

        /// <summary>
        /// A null collection is written as the count -1. Targets is a readonly field set at
        /// construction, so from OnWrite the count path is the one taken. Example: two targets
        /// write 2, then each target's own bytes in order.
        /// </summary>
        private void WriteTargetCollection(BinaryStreamWriter writer, Collection<Target<Sim>> value)
        {
            const int kNullCollectionFlag = -1;
            if (value == null)
            {
                writer.Write(kNullCollectionFlag);
                return;
            }
            writer.Write(value.Count);
            for (int i = 0; i < value.Count; ++i)
            {
                value[i].Write(writer);
            }
        }

        /// <summary>
        /// Like the caster read above, a size read that reports no collection leaves the
        /// destination collection untouched.
        /// </summary>
        private void ReadTargetCollection(BinaryStreamReader reader, Collection<Target<Sim>> collectionToWriteTo)
        {
            if (reader.ReadCollectionSize(out int count))
            {
                collectionToWriteTo.Clear(count);
                for (int i = 0; i < count; ++i)
                {
                    collectionToWriteTo.Add(Target<Sim>.Read(reader));
                }
            }
        }

        /// <summary>
        /// The checksum mixes the same four values that are serialized, so two peers holding equal
        /// commands compute equal checksums; AbilityID contributes through its hash code.
        /// </summary>
        protected override int OnGetChecksum()
        {
            return Checksum.Combine(AbilityID.GetHashCode(),
                                    CasterEntities.GetChecksum(),
                                    Targets.GetChecksum(),
                                    (int)QueueOption);
        }
        #endregion
        #endregion
    }
}
