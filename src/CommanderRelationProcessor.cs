using System;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Events.Messages;
using Carbon.Core.Services;
using Carbon.Core.UniqueIDs;
using Name = Carbon.Core.Name;

namespace Carbon.Simulation
{
    /// <summary>
    /// There are multiple scenarios that require determining whether 2 sim entities are enemies,
    /// allies, or neutral N*N times per tick; CommanderRelationProcessor eliminates the per-tick
    /// cost by calculating relations only when a non-neutral relationship can exist between 2
    /// entities.
    /// </summary>
    public partial class CommanderRelationProcessor : SimProcessorBase
        , IUse<GameAttributes>
    {
        /// <summary>
        /// Label of the shared game-database collection that maps a player index to its commander
        /// entity.
        /// </summary>
        private static readonly Name sCommanderRelationCollectionLabel = "CommanderRelationCollection".ToName();
        private static readonly Name sEntityLabel = "Entity".ToName();

        private IEventSystem mEventSystem;
        private GameAttributes mGameAttributes;

        private readonly Action<Entity<Sim>> mAddToAllCommandersCollectionDelegate;
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessCommanderRelationsDelegate;

        #region SimProcessorBase Implementation

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Seeds the shared commander collection from every entity alive at start-up;
            // non-commanders are skipped inside the delegate.
            entityProcess.RegisteredEntityTypeSystem.QueryAlive().ForEach(
                mAddToAllCommandersCollectionDelegate);
            // Both damage paths feed relations: direct attacks and vital transactions each mark
            // damage history between commanders.
            mEventSystem.EntityAttacked += OnEntityAttacked;
            mEventSystem.Register<VitalTransactionCreatedEvent<Sim>>(OnVitalTransactionCreatedEvent);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Shutdown runs the same add delegate over the live entities; the collection stops
            // growing once it holds the expected player count.
            entityProcess.RegisteredEntityTypeSystem.QueryAlive().ForEach(mAddToAllCommandersCollectionDelegate);
            mEventSystem.Unregister<VitalTransactionCreatedEvent<Sim>>(OnVitalTransactionCreatedEvent);
            mEventSystem.EntityAttacked -= OnEntityAttacked;
        }

        #endregion

        #region Event Handlers

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnVitalTransactionCreatedEvent(VitalTransactionCreatedEvent<Sim> ev)
        {
            UpdateOwnerHasDamageHistoryWith(ev.PrincipalEntity, ev.ActingEntity, ev.ActingCommander);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnEntityAttacked(Entity<Sim> attackingEntity, Entity<Sim> attackingCommanderEntity, Entity<Sim> attackedEntity)
        {
            // Self-inflicted damage is ignored, so a commander never gains damage history with
            // itself.
            ref var attackeeOwner = ref attackedEntity.Component<VitalOwnerComponent>();
            if (attackeeOwner.Owner == attackingCommanderEntity)
                return;

            // The flag is set on the attacked owner's map only; ProcessCommanderRelations later
            // mirrors the chosen relation onto both sides.
            attackeeOwner.Owner.Component<CommanderRelationComponent>()
                .RelationshipMap[attackingCommanderEntity].HasDamageHistory = true;
        }

        #endregion

        #region Implementation Details

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Runs once per tick over every live entity, and every change it makes is recorded
            // through the consistency record.
            entityProcess.RegisteredEntityTypeSystem.QueryAlive().ForEach(mProcessCommanderRelationsDelegate, consistencyRecord);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AddToAllCommandersCollection(Entity<Sim> commander)
        {
            // Only commanders go into the collection; every other entity type is ignored.
            if (!commander.HasComponent<CommanderComponent>()) return;

            // Expected player count: PlayersPerMap when it is non-zero. When it is zero, a client
            // that is not connected assumes Sim.MaxPlayers and anything else uses the live
            // connected-player count.
            var playerCount = mGameAttributes.SimulationParameters.PlayersPerMap == 0
                ? !NetworkManager.IsServer &&
                    NetworkManager.ConnectionProtocol.LocalConnection.State != ConnectionProtocol.ConnectionState.Connected ?
                        Sim.MaxPlayers :
                        NetworkManager.ConnectionProtocol.ConnectedPlayerCount
                : mGameAttributes.SimulationParameters.PlayersPerMap;

            ref var allCommandersCollection = ref GameDatabase.GetEntityCollectionReader(
                sCommanderRelationCollectionLabel).AsEnumerable();
            // Once the collection holds the expected number of commanders, no more are added.
            if (allCommandersCollection.Count == playerCount)
                return;

            ref var commanderComponent = ref commander.Component<CommanderComponent>();

            // The reader is replaced by a writer before the add, so the write goes through the
            // writer's view of the collection.
            allCommandersCollection = GameDatabase.GetEntityCollectionWriter(
                sCommanderRelationCollectionLabel).AsEnumerable();
            // Keyed by player index, so each player slot holds at most one commander.
            allCommandersCollection.Add(
                commanderComponent.PlayerAttributes.PlayerIndex.Value,
                commander);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProcessCommanderRelations(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            // The query only yields live entities, but the check is repeated here.
            if (!entity.IsAlive)
                return;

            // A non-commander is resolved to its owning commander through VitalOwnerComponent, so
            // relations are always kept per commander.
            if (!entity.HasComponent<CommanderComponent>())
            {
                ref var owner = ref entity.Component<VitalOwnerComponent>();
                entity = owner.Owner;
                Debug.Assert(entity.HasComponent<CommanderComponent>());
            }

            const RelationType kNeutral = RelationType.Neutral;
            ref var relationComponent =
                ref entity.AsComponentContainer<CommanderRelationComponent>();
            for (var otherEntity = relationComponent.RelationshipMap.Head;
                otherEntity != null;
                otherEntity = otherEntity.Next)
            {
                // Every commander's default relation is expected to stay neutral; only per-pair
                // entries in the map hold non-neutral values.
                Debug.Assert(relationComponent.DefaultRelation.RelationshipType == kNeutral);

                ref var otherComponent = ref otherEntity.AsComponentContainer<CommanderRelationComponent>();
                var otherRelation = relationComponent.RelationshipMap[otherEntity.Principal];

                // Choosing the relation: this side's default is used only when it has battle
                // history. Otherwise the other side's default is used, and if that is neutral too,
                // the existing pair entry is kept.
                var relation = relationComponent.DefaultRelation;
                if (!relation.HasBattleHistory)
                {
                    relation = otherComponent.DefaultRelation;
                    if (relation.RelationshipType == kNeutral)
                        relation = otherRelation;
                }

                // A non-neutral relation that already matches the stored one needs no write, which
                // avoids redundant consistency records.
                if (relation.RelationshipType != kNeutral
                    && relation.RelationshipType == otherRelation.RelationshipType)
                    continue;

                // Both directions are written together so the pair stays symmetric.
                relationComponent.RelationshipMap[otherEntity.Principal] = relation;
                otherComponent.RelationshipMap[entity] = relation;

                // Both components are marked modified because both maps changed.
                consistencyRecord.Modify(relationComponent);
                consistencyRecord.Modify(otherComponent);
            }
        }

        #endregion

        #region IUse<> Implementation

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Bind(GameAttributes service)
        {
            // GameAttributes is needed by AddToAllCommandersCollection; it is null outside the
            // Bind/Unbind window.
            mGameAttributes = service;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void IUse<GameAttributes>.Unbind(GameAttributes service)
        {
            mGameAttributes = null;
        }

        #endregion
    }
}
