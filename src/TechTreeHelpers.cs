/*
 * Static helpers that change and query an entity's tech tree. AddTech and RemoveTech register or
 * unregister a tech and post a TechModifiedEvent. ModifyTech works out the next TechState from an
 * operation and routes the change through those two methods or through a direct registration. The
 * queries compare per-state counts from the tree's TechStateToTechDictionary.
 * MeetsTechRequirements checks a requirement list against a cached copy of the completed counts,
 * copied into one static scratch dictionary that each call fills and then empties.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.UniqueIDs;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class TechTreeHelpers
    {
        /// <summary>
        /// The scratch dictionary is shared by every call to MeetsTechRequirements. Each call fills
        /// it and clears it on every return path, and TryFillTechScratchpad asserts it is empty
        /// before filling.
        /// </summary>
        private const int kScratchPadInitialSize = 10;
        private static readonly Dictionary<TechAttributes, int> sTechScratchPad =
            new Dictionary<TechAttributes, int>(kScratchPadInitialSize);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void AddTech<TEntity>(
            Entity<TEntity> entity,
            TechTreeComponent<TEntity> techTree,
            TechAttributes techAttributes,
            TechState techState,
            IEventBroadcaster eventBroadcaster)
            where TEntity : EntityType
        {
            // Only the debug assert catches a second registration; builds without DEBUG drop
            // Debug.Assert calls, and RegisterTech runs anyway.
            if (techTree.GetTechState(techAttributes) != null)
            {
                Debug.Assert(false,
                    $"{entity} cannot add more than one " +
                    $"instance of {techAttributes.Name}.");
            }

            techTree.RegisterTech(techAttributes, techState);

            // The tree's owner, the tech and its state are told, so what requires the tech sees
            // it.
            eventBroadcaster.Post(TechModifiedEvent<TEntity>.GetEvent(entity, techAttributes, ModificationOperation.Add, techState));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RemoveTech<TEntity>(
            Entity<TEntity> entity,
            TechTreeComponent<TEntity> techTree,
            TechAttributes techAttributes,
            TechState techState,
            IEventBroadcaster eventBroadcaster)
            where TEntity : EntityType
        {
            // UnregisterTech returns the state the tree held. The event still reports the passed
            // techState, which the assert expects to match.
            var techRegistered = techTree.UnregisterTech(techAttributes);
            Debug.Assert(techRegistered == techState,
                $"{entity} attempted to remove tech state via passed " +
                $"instance that does not agree with the value it actually is holding.");

            eventBroadcaster.Post(TechModifiedEvent<TEntity>.GetEvent(entity, techAttributes, ModificationOperation.Remove, techState));
        }

        /// <summary>
        /// The operation moves the tech on the owner's tree: Add completes it and Remove takes it
        /// off (through AddTech and RemoveTech); UnlockTechDependencies puts a tech the tree
        /// lacks there Unavailable (known, not had); UnlockTech, UnlockInstanceTech and Activate
        /// complete it (the owner has it, and what requires it is met); Deactivate leaves a tech
        /// the owner has as it is. What requires the tech is told (TechModifiedEvent) when it
        /// becomes completed or stops being so; the steps before that are not told, so an unlock
        /// followed by its activation is one event per tech.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ModifyTech<TEntity>(
            Entity<TEntity> entity,
            TechTreeComponent<TEntity> techTree,
            TechAttributes techAttributes,
            ModificationOperation operation,
            IEventBroadcaster eventBroadcaster)
            where TEntity : EntityType
        {
            // Example: a tech the tree lacks, modified with UnlockTechDependencies, becomes
            // Unavailable and is registered with no event. A later Activate moves it from
            // Unavailable to Completed, registers it again and posts one event carrying the
            // Activate operation.
            TechState? previous = techTree.GetTechState(techAttributes);
            TechState? next = previous;
            switch (operation)
            {
                case ModificationOperation.Add:
                    next = TechState.Completed;
                    break;
                case ModificationOperation.Remove:
                    next = null;
                    break;
                default:
                    // The flags are tested in order, so one operation holding both
                    // UnlockTechDependencies and Activate, applied to an absent tech, goes from
                    // null to Unavailable to Completed and ends in AddTech.
                    if ((operation & ModificationOperation.UnlockTechDependencies) != 0 && next == null)
                    {
                        next = TechState.Unavailable;
                    }
                    if ((operation & (ModificationOperation.UnlockTech | ModificationOperation.UnlockInstanceTech | ModificationOperation.Activate)) != 0)
                    {
                        next = TechState.Completed;
                    }
                    break;
            }

            // No change means no registration and no event. Remove on an absent tech, Add on a
            // completed one, and an operation with none of the tested flags all stop here.
            if (next == previous)
            {
                return;
            }

            if (next == null)
            {
                // previous has a value here, since the case where both are null returned above.
                RemoveTech(entity, techTree, techAttributes, previous.Value, eventBroadcaster);
                return;
            }

            if (previous == null && next == TechState.Completed)
            {
                // A tech that goes straight from absent to completed is added through AddTech, so
                // its event carries Add, not the passed operation.
                AddTech(entity, techTree, techAttributes, TechState.Completed, eventBroadcaster);
                return;
            }

            techTree.RegisterTech(techAttributes, next.Value);
            // Only two cases reach here. Null to Unavailable posts nothing; a held state moving to
            // Completed posts an event carrying the passed operation.
            if (previous == TechState.Completed || next == TechState.Completed)
            {
                eventBroadcaster.Post(TechModifiedEvent<TEntity>.GetEvent(entity, techAttributes, operation, next.Value));
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool MeetsTechCountRequirement<TEntity>(TechTreeComponent<TEntity> entityTechTree, TechRequirement techRequirement)
            where TEntity : EntityType
        {
            // Forwards the requirement's tech, state, value and operation unchanged.
            return MeetsTechCount(entityTechTree, techRequirement.Tech,
                techRequirement.TechStateToCheck, techRequirement.ValueToUse, techRequirement.Operation);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool MeetsTechCount<TEntity>(
            TechTreeComponent<TEntity> entityTechTree,
            TechAttributes techAttributes,
            TechState techState,
            int valueToCheck,
            OperationType operation)
            where TEntity : EntityType
        {
            // When no state is held for the tech, the operation is not applied: the result is true
            // exactly when valueToCheck is zero or less. Example: a tech held as Completed with
            // count 2, checked against Completed GreaterThanOrEqualTo 2, gives 2 >= 2, which is
            // true; checked against Unavailable instead, the count is 0 and 0 >= 2 is false.
            var entityTechState = entityTechTree.GetTechState(techAttributes);
            if (entityTechState == null)
                return valueToCheck <= .0f;

            // The tech counts only in the state asked for.
            return Compare(
                entityTechState == techState ? entityTechTree.TechStateToTechDictionary[techState].GetValue(techAttributes) : 0, valueToCheck, operation);
        }

        /// <summary>
        /// The count compared with the value by the operation.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool Compare(int count, int value, OperationType operation)
        {
            // Any operation outside the five listed falls to the inequality test.
            switch (operation)
            {
                case OperationType.EqualTo: return count == value;
                case OperationType.GreaterThan: return count > value;
                case OperationType.LessThan: return count < value;
                case OperationType.GreaterThanOrEqualTo: return count >= value;
                case OperationType.LessThanOrEqualTo: return count <= value;
                default: return count != value;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetCompletedTechCount<TEntity>(
            Entity<TEntity> entity, TechAttributes techAttributes)
            where TEntity : EntityType
        {
            // Only completed instances count.
            var techTree = entity.GetComponent<TechTreeComponent<TEntity>>();
            // A missing tree, or no completed entry for the tech, gives 0.
            return techTree != null && techTree.TechStateToTechDictionary[TechState.Completed].TryGetValue(techAttributes, out var count) ? count : 0;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool MeetsTechRequirements(Entity<Sim> entity,
            Collection<TechAttributes> requirements,
            bool isSatisfiedByAny)
        {
            var techTreeComponent = TechTreeComponent<Sim>.GetOrAddTechTreeComponent(entity);
            // The scratchpad now holds the cached completed counts; a tech counts as met when its
            // count is above zero.
            TryFillTechScratchpad(techTreeComponent, sTechScratchPad);

            foreach (var techAttributes in requirements)
            {
                var meetsRequirement = sTechScratchPad.TryGetValue(techAttributes, out var techCount) && techCount > 0;
                // In any-mode the first met requirement returns true; in all-mode the first unmet
                // one returns false.
                if (meetsRequirement && isSatisfiedByAny)
                {
                    sTechScratchPad.Clear();
                    return true;
                }

                if (!meetsRequirement && !isSatisfiedByAny)
                {
                    sTechScratchPad.Clear();
                    return false;
                }
            }

            sTechScratchPad.Clear();
            // Reaching the end means there was no early exit. Any-mode found nothing met and
            // returns false, and all-mode found nothing unmet and returns true. An empty
            // requirement list also lands here, giving false for any-mode and true for all-mode.
            return !isSatisfiedByAny;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void TryFillTechScratchpad(TechTreeComponent<Sim> techTreeComponent, Dictionary<TechAttributes, int> scratchpad)
        {
            // When the cache is missing or stale, it is rebuilt from the completed techs.
            if (techTreeComponent.CachedAvailableTechs == null || techTreeComponent.AvailableTechsStale)
            {
                // The flag is reset before the rebuild, and ToDictionary builds a separate
                // dictionary. Later changes to the completed counts are therefore not seen until
                // the stale flag is set again or the cache is nulled.
                techTreeComponent.AvailableTechsStale = false;
                techTreeComponent.CachedAvailableTechs = techTreeComponent.TechStateToTechDictionary[TechState.Completed].ToDictionary(pair => pair.Key, pair => pair.Value);
            }

            // The cached counts are copied into the scratchpad, which must be empty at
            // this point.
            Debug.Assert(scratchpad.Count == 0);
            // Dictionary.Add throws for a key already present, which is why the scratchpad has to
            // start empty.
            foreach (var pair in techTreeComponent.CachedAvailableTechs)
                scratchpad.Add(pair.Key, pair.Value);
        }
    }
}
