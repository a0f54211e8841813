using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Header;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Relation lookups: an entity belongs to the commander in its CommanderOwnership component,
    /// and a commander keeps the relations it has to other commanders in its
    /// CommanderRelationCollection; a missing entry is the default (neutral) relation (see
    /// CommanderRelationProcessor).
    /// </summary>
    public static class CommanderRelationHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ComponentID<TEntity, object> GetNoneComponent<TEntity>() where TEntity : EntityType
        {
            // No component is stored under the default ID, so no commander carries it.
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
                relationComponent = initiator.AddComponent(new CommanderRelationCollection<Sim>());
            }

            DiplomacyState oldDiplomacyState = GetDiplomacyState(initiator, receiver);

            // Only the initiator's side changes; the receiver's relation back stays as it was.
            UpdateOrCreateRelation(relationComponent, receiver, newDiplomacyState);

            eventBroadcaster.Post(CommanderRelationChangedEvent.GetEvent(initiator, receiver, oldDiplomacyState, newDiplomacyState));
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

            // The commanders compared are those the commander holds a relation to; a commander
            // without relations has none to compare. The collection is not cleared first.
            if (!commanderToCheck.IsValid || !commanderToCheck.TryGetComponent<CommanderRelationCollection<TEntity>>(out var commanderRelationsComponent) || commanderRelationsComponent == null)
            {
                return;
            }

            foreach (var relationToBeCompared in commanderRelationsComponent)
            {
                if (relationToBeCompared != null)
                {
                    allCommanders.Add(relationToBeCompared.RelatedCommander);
                }
            }

            var allCommanderCount = allCommanders.Count;
            for (var commanderIndex = 0; commanderIndex < allCommanderCount; ++commanderIndex)
            {
                var commander = allCommanders[commanderIndex];

                if (commanderToCheck == commander)
                {
                    continue;
                }

                // Commanders that are gone or eliminated (terminal) are never included.
                if (!commander.IsAlive || (commander.TryGetComponent<Commander<TEntity>>(out var commanderComponent) && commanderComponent.CurrentParticipationStatus == ParticipationStatus.Eliminated))
                {
                    continue;
                }

                // Commanders carrying the required component are always included, whatever their
                // relation.
                if (commander.HasComponent(requiredComponent))
                {
                    entityCollection.Add(commander);
                    continue;
                }

                // A commander is skipped when its stored relation shares no flag with the
                // diplomacy state asked for.
                if (commanderRelationsComponent.TryGetValue(commander, out var relation) && relation != null && ((relation.CurrentRelation & diplomacyState) == 0))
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
            // An entity stands for its commander; either side without a commander has no relation.
            from = GetCommander(from);
            to = GetCommander(to);
            if (!from.IsValid || !to.IsValid)
            {
                return DiplomacyState.None;
            }

            if (from == to)
            {
                // A commander is always its own self.
                return DiplomacyState.Self;
            }

            if (!from.TryGetComponent<CommanderRelationCollection<TEntity>>(out var relationComponent) || relationComponent == null || !relationComponent.Contains(to))
            {
                // A missing collection or entry falls back to the default relation.
                return DiplomacyState.Default;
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
            // Self for self.
            return (relationState == DiplomacyState.Friendly) || (relationState == DiplomacyState.Self) || (from == to);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsHostile<TEntity>(Entity<TEntity> from, Entity<TEntity> to)
            where TEntity : EntityType
        {
            if (!to.IsValid)
            {
                return false;
            }

            return GetDiplomacyState(from, to) == DiplomacyState.Hostile;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void UpdateOrCreateRelation<TEntity>(CommanderRelationCollection<TEntity> relationCollection, Entity<TEntity> relationTo, DiplomacyState newRelationState)
            where TEntity : EntityType
        {
            if (!relationCollection.TryGetValue(relationTo, out var relation) || relation == null)
            {
                relation = new CommanderRelation<TEntity>(relationTo, newRelationState);
                relationCollection.Add(relation);
            }

            // Updates in place when an entry exists, so repeated calls never add a second entry
            // for one commander.
            relation.CurrentRelation = newRelationState;
        }

        /// <summary>
        /// Get the commander relation collection if available. It is on the entity itself, or on
        /// the commander that owns the entity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommanderRelationCollection<TEntity> GetCommanderRelationCollection<TEntity>(Entity<TEntity> entity, out Entity<TEntity> relationOwner) where TEntity : EntityType
        {
            var relationCollection = entity.IsValid ? entity.GetComponent<CommanderRelationCollection<TEntity>>() : null;
            if (relationCollection != null)
            {
                relationOwner = entity;
                return relationCollection;
            }

            // Falls back to the commander that owns the entity.
            var commander = GetCommander(entity);
            relationCollection = commander.IsValid ? commander.GetComponent<CommanderRelationCollection<TEntity>>() : null;
            if (relationCollection != null)
            {
                relationOwner = commander;
                return relationCollection;
            }

            relationOwner = default;
            return default;
        }

        /// <summary>
        /// Get the relation attributes for the provided entity to use. Prioritizes the relation owner's CommanderRelationAttributes blueprint element if available
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommanderRelationAttributes GetEntityRelationAttributes<TEntity>(Entity<TEntity> entity, CommanderRelationAttributes defaultAttributes)
            where TEntity : EntityType
        {
            GetCommanderRelationCollection(entity, out var relationOwner);
            // Without an owner or relation component, the defaults passed in apply.
            if (!relationOwner.IsValid || !relationOwner.TryGetComponent<EntityInitializationComponent<TEntity>>(out var attributesInformationComponent))
            {
                return defaultAttributes;
            }

            if (attributesInformationComponent == null || attributesInformationComponent.Blueprint == null || attributesInformationComponent.Blueprint.GetElement<CommanderRelationAttributes>() == null)
            {
                return defaultAttributes;
            }

            return attributesInformationComponent.Blueprint.GetElement<CommanderRelationAttributes>();
        }

        /// <summary>
        /// Determines if the vision of a <see cref="visionProvider"/> is shared to a <see cref="visionReceiver"/>. This is used by FOW to adjust the vision.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsVisionShared<TEntity>(Entity<TEntity> visionProvider, Entity<TEntity> visionReceiver, GameAttributes gameAttributes)
            where TEntity : EntityType
        {
            var relationAttributes = CommanderRelationHelper.GetEntityRelationAttributes(visionProvider, gameAttributes.DefaultCommanderRelationAttributes?.Target);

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
            return commanderRelation.Equals(visionReceiver) || (relationAttributes != null && CommanderRelationHelper.SatisfiesDiplomacyFilter(visionProvider, visionReceiver, relationAttributes.ShareVisionFilter));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool SatisfiesDiplomacyFilter<TEntity>(Entity<TEntity> from, Entity<TEntity> to, DiplomacyState diplomacyFilter)
            where TEntity : EntityType
        {
            if (from == to)
            {
                return true;
            }

            // None and TriggerRelationCheck throw only after the self check, so asking about
            // self never throws.
            if ((diplomacyFilter == DiplomacyState.None) || (diplomacyFilter == DiplomacyState.TriggerRelationCheck))
            {
                throw new InvalidOperationException($"Diplomacy state \"{diplomacyFilter}\" is not supported");
            }

            if (CommanderRelationHelper.GetDiplomacyState(from, to) == DiplomacyState.Friendly && diplomacyFilter == DiplomacyState.Friendly)
            {
                return true;
            }

            // All matches every pair; Friendly matches only friends; Hostile and the other states
            // match only from == to.
            return diplomacyFilter == DiplomacyState.All;
        }

        /// <summary>
        /// The entity itself when it is a commander, else the commander that owns it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Entity<TEntity> GetCommander<TEntity>(Entity<TEntity> entity)
            where TEntity : EntityType
        {
            if (!entity.IsValid)
            {
                return Entity<TEntity>.None;
            }

            return entity.HasComponent<Commander<TEntity>>() ? entity : CommanderOwnershipHelper<TEntity>.GetCommanderEntityForEntity(entity);
        }
    }
}
