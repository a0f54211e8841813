using System.Collections.Generic;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.UniqueIDs;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Add, remove and query helpers for per-entity tech trees.
    /// </summary>
    public static class TechTreeHelpers
    {
        private const int kScratchPadInitialSize = 10;
        /// <summary>
        /// One shared scratch dictionary, reused across calls and cleared before each return, so
        /// these helpers are not reentrant.
        /// </summary>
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
            // A tech's TechID must equal the owning entity's unique id; any other pairing is
            // rejected in debug builds.
            DebugVerify.That(techAttributes.TechID == entity.GetUniqueID(),
                $"{entity.GetUniqueID()} ({entity.GetName()}) cannot hold an instance of " +
                $"{techAttributes.TechID} ({techAttributes.GetName()}), which is meant for use " +
                $"by a different entity.");

            // Adding the same tech twice is only asserted in debug builds; registration still
            // proceeds afterwards.
            if (techTree.GetTechState(techAttributes) != null)
            {
                Debug.Assert(false,
                    $"{entity.GetUniqueID()} ({entity.GetName()}) cannot add more than one " +
                    $"instance of {techAttributes.TechID} ({techAttributes.GetName()}).");
            }

            ref var record = ref techTree.RegisterTech(techAttributes, techState);
            // A BaseMultipleLimit of zero also attaches the attributes as a weak component;
            // RemoveTech detaches it under the same rule.
            if (record.BaseMultipleLimit == 0)
                entity.AddWeakComponent<TechAttributes, TEntity>(techAttributes);

            techState.EntityComponent.AddToFirst(eventBroadcaster, false);
            // Ticking is enabled only for an incomplete tech whose prerequisites are already
            // available.
            if (!techState.Complete && techTree.IsTechAvailable(techState.AttributesEntity))
                techState.EntityComponent.EnableTick(eventBroadcaster);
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
            // Order matters: disable and unlink the tech's entity component before unregistering
            // the tech.
            if (techState.EntityComponent.IsActive)
                techState.EntityComponent.Disable(eventBroadcaster);
            techState.EntityComponent.Unlink(eventBroadcaster);

            var techRegistered = techTree.UnregisterTech(techState.AttributesEntity);
            Debug.Assert(techRegistered == techState,
                $"{entity.GetUniqueID()} attempted to remove tech state via passed " +
                $"instance that does not agree with the value it actually is holding.");
            if (techAttributes.BaseMultipleLimit == 0)
                entity.RemoveComponent<TechAttributes>();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool MeetsTechCountRequirement<TEntity>(TechTreeComponent<TEntity> entityTechTree, TechRequirement techRequirement)
            where TEntity : EntityType
        {
            return MeetsTechCount(entityTechTree, techRequirement.TechAttributes,
                techRequirement.RequiredTechState, techRequirement.Value, techRequirement.RequirementType);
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
            var entityTechState = entityTechTree.GetTechState(techAttributes);
            // A missing tech counts as zero, so the requirement passes only when valueToCheck is
            // zero or less.
            if (entityTechState == null)
                return valueToCheck <= .0f;

            return operation.ComparePotential(
                entityTechState.Count, techState.Count, valueToCheck);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetCompletedTechCount<TEntity>(
            Entity<TEntity> entity, TechAttributes techAttributes)
            where TEntity : EntityType
        {
            // Only valid for techs where zero progress counts as exactly one.
            Debug.Assert(techAttributes.CountWithCurrentProgress(0) == 1);

            return entity.AsComponentContainer<TechTreeComponent<TEntity>>()
                .GetTechState(techAttributes)?.AccumulatedDatasetList.Count ?? 0;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool MeetsTechRequirements(Entity<Sim> entity,
            Collection<TechAttributes> requirements,
            bool isSatisfiedByAny)
        {
            var techTreeComponent = entity.AsComponentContainer<TechTreeComponent<Sim>>();
            // The scratchpad must be cleared before every return, because the next fill expects it
            // to start empty.
            TryFillTechScratchpad(techTreeComponent, sTechScratchPad);

            foreach (var techAttributes in requirements)
            {
                // A requirement is met only when the cached count for that tech is positive.
                var meetsRequirement = sTechScratchPad.TryGetValue(techAttributes, out var techCount) && techCount > 0;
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
            // After the whole loop: with "any" semantics nothing matched, so the result is false;
            // with "all" semantics everything matched, so the result is true.
            return !isSatisfiedByAny;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void TryFillTechScratchpad(TechTreeComponent<Sim> techTreeComponent, Dictionary<TechAttributes, int> scratchpad)
        {
            // When the cache is missing or stale, the scratchpad itself is installed as the cache
            // and left unfilled, so that call sees no techs at all.
            if (techTreeComponent.CachedAvailableTechs == null || techTreeComponent.AvailableTechsStale)
            {
                techTreeComponent.AvailableTechsStale = false;
                techTreeComponent.CachedAvailableTechs = scratchpad;
                return;
            }

            // Otherwise the cached counts are copied into the scratchpad, which must be empty at
            // this point.
            Debug.Assert(scratchpad.Count == 0);
            scratchpad.CloneFrom(techTreeComponent.CachedAvailableTechs);
        }
    }
}
