using System;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using Name = Carbon.Core.Name;

namespace Carbon.Simulation
{
    /// <summary>
    /// There are multiple scenarios that require determining whether 2 sim entities are enemies,
    /// allies, or neutral N*N times per tick; CommanderRelationProcessor eliminates the per-tick
    /// cost by calculating relations only when a non-neutral relationship can exist between 2
    /// entities: when one commander's entity damages another's.
    /// </summary>
    public partial class CommanderRelationProcessor : SimProcessorBase
    {
        private static readonly Name sCommanderRelationsName = "CommanderRelations";

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        /// <summary>
        /// Damage history gathered since the last tick: the attacked commander at an index was
        /// damaged by the attacking commander at the same index.
        /// </summary>
        private readonly Collection<Entity<Sim>> mAttackedCommanders = new Collection<Entity<Sim>>();
        private readonly Collection<Entity<Sim>> mAttackingCommanders = new Collection<Entity<Sim>>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CommanderRelationProcessor()
            : base(SimProfilerCategory.Commander, nameof(CommanderRelationProcessor))
        {
        }

        #region SimProcessorBase Implementation

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
            // Vital transactions mark damage history between commanders.
            entityProcess.AddHandler<VitalTransactionCreatedEvent<Sim>>(OnVitalTransactionCreatedEvent);
            entityProcess.AddHandler<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<VitalTransactionCreatedEvent<Sim>>(OnVitalTransactionCreatedEvent);
            entityProcess.RemoveHandler<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent);
            mAttackedCommanders.Clear();
            mAttackingCommanders.Clear();
            mEntityProcess = null;
        }

        #endregion

        #region Event Handlers

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnVitalTransactionCreatedEvent(VitalTransactionCreatedEvent<Sim> ev)
        {
            // Only damage makes damage history; healing does not.
            if (ev.VitalTransaction.Operator != TransactionOperator.Remove)
            {
                return;
            }

            var attackingCommander = ev.VitalTransaction.SourceCommander.IsValid ? ev.VitalTransaction.SourceCommander : GetCommander(ev.VitalTransaction.SourceEntity);
            OnEntityAttacked(attackingCommander, ev.VitalOwner);
        }

        /// <summary>
        /// The slots' commanders start with the relations their slots name: friendly towards the
        /// commanders of the allied slots, hostile towards those of the hostile slots.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnSlotCommandersInitializedEvent(SlotCommandersInitializedEvent ev)
        {
            foreach (var slot in ev.SlotInitializedCommanders)
            {
                foreach (var other in ev.SlotInitializedCommanders)
                {
                    if (!slot.CommanderEntity.IsValid || !other.CommanderEntity.IsValid || slot.SlotIndex == other.SlotIndex)
                        continue;

                    if (slot.AlliedSlots != null && Array.IndexOf(slot.AlliedSlots, other.SlotIndex) >= 0)
                        SetRelation(GetOrAddRelations(slot.CommanderEntity), other.CommanderEntity, DiplomacyState.Friendly);

                    if (slot.HostileSlots != null && Array.IndexOf(slot.HostileSlots, other.SlotIndex) >= 0)
                        SetRelation(GetOrAddRelations(slot.CommanderEntity), other.CommanderEntity, DiplomacyState.Hostile);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnEntityAttacked(Entity<Sim> attackingCommanderEntity, Entity<Sim> attackedEntity)
        {
            // Self-inflicted damage is ignored, so a commander never gains damage history with
            // itself; nor does damage with no commander on either side.
            var attackeeOwner = GetCommander(attackedEntity);
            if (!attackeeOwner.IsValid || !attackingCommanderEntity.IsValid || attackeeOwner == attackingCommanderEntity)
                return;

            // The history is kept for the attacked owner; ProcessCommanderRelations later
            // mirrors the chosen relation onto both sides.
            mAttackedCommanders.Add(attackeeOwner);
            mAttackingCommanders.Add(attackingCommanderEntity);
        }

        #endregion

        #region Implementation Details

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Runs once per tick over the damage history of the tick, and every change it makes is
            // recorded through the consistency record.
            for (var i = 0; i < mAttackedCommanders.Count; ++i)
            {
                ProcessCommanderRelations(mAttackedCommanders[i], mAttackingCommanders[i], consistencyRecord);
            }

            mAttackedCommanders.Clear();
            mAttackingCommanders.Clear();
        }

        /// <summary>
        /// An entity's commander: the entity itself when it is a commander, else the commander
        /// that owns it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static Entity<Sim> GetCommander(Entity<Sim> entity)
        {
            if (!entity.IsValid)
                return Entity<Sim>.None;

            return entity.HasComponent<Commander<Sim>>() ? entity : CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProcessCommanderRelations(Entity<Sim> entity, Entity<Sim> otherEntity, IConsistencyRecord consistencyRecord)
        {
            if (!entity.IsAlive || !otherEntity.IsAlive)
                return;

            // A commander whose relation attributes do not turn it hostile when attacked keeps
            // its relations.
            var relationAttributes = entity.TryGetComponent(out EntityInitializationComponent<Sim> initialization) && initialization.Blueprint != null
                ? initialization.Blueprint.GetElement<CommanderRelationAttributes>()
                : null;
            if (relationAttributes == null || !relationAttributes.HostileWhenAttacked)
                return;

            const DiplomacyState kNeutral = DiplomacyState.Neutral;
            var relationComponent = GetOrAddRelations(entity);
            var otherComponent = GetOrAddRelations(otherEntity);

            // A missing entry is the default (neutral) relation.
            var otherRelation = relationComponent.TryGetValue(otherEntity, out var storedRelation) && storedRelation != null
                ? storedRelation.CurrentRelation
                : kNeutral;

            // Only an attack by a neutral commander changes the relation: a non-neutral relation
            // stays as it is, which avoids redundant consistency records.
            if (otherRelation != kNeutral)
                return;

            // Both directions are written together so the pair stays symmetric.
            const DiplomacyState relation = DiplomacyState.Hostile;
            SetRelation(relationComponent, otherEntity, relation);
            SetRelation(otherComponent, entity, relation);

            // Both collections are recorded because both changed.
            consistencyRecord.AddElement(sCommanderRelationsName, relationComponent.GetChecksum());
            consistencyRecord.AddElement(sCommanderRelationsName, otherComponent.GetChecksum());
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static CommanderRelationCollection<Sim> GetOrAddRelations(Entity<Sim> commander)
        {
            if (!commander.TryGetComponent(out CommanderRelationCollection<Sim> relations) || relations == null)
            {
                relations = commander.AddComponent(new CommanderRelationCollection<Sim>());
            }

            return relations;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SetRelation(CommanderRelationCollection<Sim> relations, Entity<Sim> relatedCommander, DiplomacyState relation)
        {
            if (relations.TryGetValue(relatedCommander, out var stored) && stored != null)
            {
                stored.CurrentRelation = relation;
                return;
            }

            relations.Add(new CommanderRelation<Sim>(relatedCommander, relation));
        }

        #endregion
    }
}
