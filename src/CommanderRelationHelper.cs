using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Header;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public static class CommanderRelationHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ComponentID<TEntity, object> GetNoneComponent<TEntity>() where TEntity : EntityType
        {
            switch (typeof(TEntity))
            {
                // Only Sim has a none component; other entity types get a default ID.
                case var _ when typeof(TEntity) == typeof(Sim):
                    {
                        var cid = SimComponentID.None as ComponentID<TEntity, object>;
                        return cid;
                    }
            }

            return default;
        }

        /// <summary>
        /// Set the relation of one entity towards another. This does not necessarily mean that the reverse is true (ie Entity A might hate entity B, but entity B might not hate Entity A).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetDiplomacyState(Entity<Sim> initiator, Entity<Sim> receiver, DiplomacyState newDiplomacyState, IEventBroadcaster eventBroadcaster)
        {
            if (!initiator.TryGetComponent<CommanderRelationCollection<Sim>>(out var relationComponent) || relationComponent == null)
            {
                // The relation collection is created on first use, so an initiator needs no
                // collection beforehand.
                relationComponent = initiator.AddComponent<CommanderRelationCollection<Sim>>();
            }

            // Only the initiator's side changes; the receiver's relation back stays as it was.
            UpdateOrCreateRelation(relationComponent, receiver, newDiplomacyState);

            if (initiator.TryGetComponent<Socket<Sim>>(out var socketComponent) && socketComponent != null)
            {
                socketComponent.GlobalSubject.FireEvent(CommanderRelationshipChangedEvent.Create(initiator, receiver, newDiplomacyState));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetCommandersWithDiplomacyStateForCommander<TEntity>(Entity<TEntity> commanderToCheck, Collection<Entity<TEntity>> entityCollection, DiplomacyState diplomacyState)
            where TEntity : EntityType
        {
            var cid = GetNoneComponent<TEntity>();
            GetCommandersWithComponentAndDiplomacyStateForCommander(commanderToCheck, entityCollection, diplomacyState, cid);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetCommandersWithComponentAndDiplomacyStateForCommander<TEntity, TComponent>(Entity<TEntity> commanderToCheck, Collection<Entity<TEntity>> entityCollection, DiplomacyState diplomacyState, ComponentID<TEntity, TComponent> requiredComponent)
            where TEntity : EntityType
            where TComponent : class
        {
            // Clears the shared static list, so this method cannot be re-entered or run
            // concurrently.
            CommanderRelationCollection<TEntity>.AllCommanders.Clear();
            var allCommanders = CommanderRelationCollection<TEntity>.AllCommanders;

            foreach (var commanderToBeCompared in commanderToCheck.DB.Resolve(Entity<TEntity>.CommanderVirtualCID))
            {
                allCommanders.Add(commanderToBeCompared);
            }

            var commanderRelationsComponent = commanderToCheck.GetComponent<CommanderRelationCollection<TEntity>>();

            var allCommanderCount = allCommanders.Count;
            for (var commanderIndex = 0; commanderIndex < allCommanderCount; ++commanderIndex)
            {
                var commander = allCommanders[commanderIndex];

                if (commanderToCheck == commander)
                {
                    continue;
                }

                // Commanders carrying the required component are always included, whatever their
                // relation.
                if (commander.HasComponent(requiredComponent.DataType))
                {
                    entityCollection.Add(commander);
                    continue;
                }

                // A commander is skipped only when a stored relation exists and differs;
                // commanders with no stored relation are included.
                if (commanderToCheck.DB.Inspect(commanderRelationsComponent.ID).TryLookup(commanderToCheck.DB, commanderToCheck, CommanderRelationCollection<TEntity>.ComponentID, out var commanderRelationComponent) && commanderRelationComponent != null && commanderRelationComponent.TryGetKeyedItem(commander, out var relation) && relation != null && (relation.CurrentRelation != diplomacyState))
                {
                    continue;
                }

                entityCollection.Add(commander);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FillCommandersWithDiplomacyState<TEntity>(Entity<TEntity> contextCommander, DiplomacyState diplomacyState, Collection<Entity<TEntity>> commandersWithDiplomacyState)
            where TEntity : EntityType
        {
            // The output is cleared even when the commander has no relation collection, so it
            // comes back empty then.
            commandersWithDiplomacyState.Clear();

            var relationComponent = contextCommander.GetComponent<CommanderRelationCollection<TEntity>>();
            if (relationComponent == null)
            {
                return;
            }

            var itemCount = relationComponent.Count;
            for (var itemIndex = 0; itemIndex < itemCount; ++itemIndex)
            {
                var commanderRelation = relationComponent[itemIndex];
                if (commanderRelation.CurrentRelation != diplomacyState)
                {
                    continue;
                }

                commandersWithDiplomacyState.Add(commanderRelation.RelatedCommander);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DiplomacyState GetDiplomacyState<TEntity>(Entity<TEntity> from, Entity<TEntity> to)
            where TEntity : EntityType
        {
            if (from == to)
            {
                // A commander is always its own ally.
                return DiplomacyState.Ally;
            }

            if (!from.TryGetComponent<CommanderRelationCollection<TEntity>>(out var relationComponent) || relationComponent == null || !relationComponent.Contains(to))
            {
                // A missing collection or entry falls back to the game mode's default relation.
                return from.Simulation.GameAttributes.GameModeAttributes.DefaultRelationBetweenCommanders;
            }

            return relationComponent[to].CurrentRelation;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsFriendlyOrSelf<TEntity>(Entity<TEntity> from, Entity<TEntity> to)
            where TEntity : EntityType
        {
            if (!to.IsValid)
            {
                return false;
            }

            var relationState = GetDiplomacyState(from, to);
            // The from == to check is redundant after GetDiplomacyState, which already returns
            // Ally for self.
            return (relationState == DiplomacyState.Ally) || (from == to);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsHostile<TEntity>(Entity<TEntity> from, Entity<TEntity> to)
            where TEntity : EntityType
        {
            if (!to.IsValid)
            {
                return false;
            }

            return GetDiplomacyState(from, to) == DiplomacyState.Enemy;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateOrCreateRelation<TEntity>(CommanderRelationCollection<TEntity> relationCollection, Entity<TEntity> relationTo, DiplomacyState newRelationState)
            where TEntity : EntityType
        {
            if (!relationCollection.TryGetKeyedItem(relationTo, out var relation) || relation == null)
            {
                relation = StackPool<CommanderRelation<TEntity>>.Shared.Reserve();
                relationCollection.Add(relation);
            }

            // Updates in place when an entry exists, so repeated calls never add a second entry
            // for one commander.
            relation.CurrentRelation = newRelationState;
        }

        /// <summary>
        /// Get the commander relation collection if available. Might be on the entity itself or on a global entity if using multiple commanders per player
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommanderRelationCollection<TEntity> GetCommanderRelationCollection<TEntity>(Entity<TEntity> entity, out Entity<TEntity> relationOwner) where TEntity : EntityType
        {
            var relationCollection = entity.GetComponent<CommanderRelationCollection<TEntity>>();
            if (relationCollection != null)
            {
                // With global relations enabled, an entity's own collection is returned without an
                // owner.
                relationOwner = entity.Simulation.GameModeAttributes.CanRelateByGlobalEntities ? default : entity;
                return relationCollection;
            }

            if (!entity.Simulation.GameModeAttributes.CanRelateByGlobalEntities)
            {
                relationOwner = default;
                return default;
            }

            // Returns the first global entity holding a collection; the container order decides
            // ties.
            foreach (var globalEntity in entity.Simulation.Global.Container.AllEntities)
            {
                relationCollection = globalEntity.GetComponent<CommanderRelationCollection<TEntity>>();
                if (relationCollection != null)
                {
                    relationOwner = globalEntity;
                    return relationCollection;
                }
            }

            relationOwner = default;
            return default;
        }

        /// <summary>
        /// Get the relation attributes for the provided entity to use. Prioritizes CommanderRelationComponent attributes if available
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommanderRelationAttributes GetEntityRelationAttributes<TEntity>(Entity<TEntity> entity, CommanderRelationAttributes defaultAttributes)
            where TEntity : EntityType
        {
            GetCommanderRelationCollection(entity, out var relationOwner);
            // Without an owner or relation component, the defaults passed in apply.
            if (relationOwner == null || !relationOwner.TryGetComponent<CommanderRelationComponent>(out var attributesInformationComponent))
            {
                return defaultAttributes;
            }

            if (attributesInformationComponent == null || attributesInformationComponent.Attributes == null)
            {
                return defaultAttributes;
            }

            return attributesInformationComponent.Attributes;
        }

        /// <summary>
        /// Determines if the vision of a <see cref="visionProvider"/> is shared to a <see cref="visionReceiver"/>. This is used by FOW to adjust the vision.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsVisionShared<TEntity>(Entity<TEntity> visionProvider, Entity<TEntity> visionReceiver, GameAttributes gameAttributes)
            where TEntity : EntityType
        {
            var relationAttributes = CommanderRelationHelper.GetEntityRelationAttributes(visionProvider, gameAttributes.GameModeAttributes.CommanderRelationAttributes);

            /*
             * The relation attributes cannot be invalid at all times!
             * This can happen if there is an issue with the organization of the relation components.
             * The entity processor *must* construct the commander relations from entities that are relative to the local entity.
             * Ie, *no* global entity should hold any references to entities that are implicit to it. It must refer to them by the local entity as the "perspective" entity.
             *
             * For example,
             *       given a Unit A, which is a part of some Player _A_. And another user's Unit B, which is part of some Player _B_, and some Observer, Player _Obs_,
             *       the entity processor *must* construct relations as follows:
             *
             *       Player _A_                     |    Player _B_                     |    Player _Obs_
             *          \- Unit A                   |       \- Unit A                   |       \- Unit A
             *              \- Commander Relation   |           \- Commander Relation   |           \- Commander Relation
             *                  \- Player _A_       |               \- Player _A_       |               \- Player _A_
             *                                    /           \- Commander Relation   |           \- Commander Relation
             *                                   /                |- Player _B_       |               \- Player _B_
             *                                                    \- Player _Obs_     |               \- Player _Obs_
             *
             * The rest of the simulation logic blocks can then optimize for relation lookup speed, as RelationA will be needed by RelationComponentB
             * and RelationB will be needed by RelationComponentA.
             */
            var commanderRelation = CommanderRelationHelper.GetDiplomacyState(visionProvider, visionReceiver);
            return commanderRelation.Equals(visionReceiver) || (relationAttributes != null && CommanderRelationHelper.SatisfiesDiplomacyFilter(visionProvider, visionReceiver, relationAttributes.SharesVisionWith));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesDiplomacyFilter<TEntity>(Entity<TEntity> from, Entity<TEntity> to, DiplomacyState diplomacyFilter)
            where TEntity : EntityType
        {
            if (from == to)
            {
                return true;
            }

            // Invalid and TriggerRelationCheck throw only after the self check, so asking about
            // self never throws.
            if ((diplomacyFilter == DiplomacyState.Invalid) || (diplomacyFilter == DiplomacyState.TriggerRelationCheck))
            {
                throw new InvalidOperationException($"Diplomacy state \"{diplomacyFilter}\" is not supported");
            }

            if (CommanderRelationHelper.GetDiplomacyState(from, to) == DiplomacyState.Ally && diplomacyFilter == DiplomacyState.Ally)
            {
                return true;
            }

            // Any matches every pair; Ally matches only allies; Enemy and the other states match
            // only from == to.
            return diplomacyFilter == DiplomacyState.Any;
        }
    }
}
