/*
 * Extension methods on entities for reading a blueprint, a blueprint element or a debug name. The
 * two Safe lookups catch exceptions and report any failure through DebugUtility, returning a
 * fallback instead: a blueprint named kNoBlueprintEntityName or a new default element.
 * GetEntityDebugDisplayName combines both lookups and stores a newly made display-name element in
 * the blueprint when none exists, so later calls find it.
 */
using Carbon.Core.Entities;
using Carbon.Math.Core.Utilities;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public static class SimEntityExtensions
    {
        public const string kNoneEntityName = "NoneEntity";
        /// <summary>
        /// Used in the error text when the entity itself is null.
        /// </summary>
        public const string kInvalidEntityName = "InvalidEntity";
        public const string kNoBlueprintEntityName = "NoBlueprintEntity";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityBlueprint GetSafeBlueprint<TEntity>(this Entity<TEntity> entity)
            where TEntity : EntityType
        {
            const string debugName = nameof(SimEntityExtensions.GetSafeBlueprint);

            try
            {
                var blueprint = entity?.Blueprint;
                // A non-null blueprint returns here; every other path reports an error and falls
                // through to the fallback below.
                if (blueprint is not null) return blueprint;

                string blueprintDebugName = entity is not null ? entity.Identify()
                                                               : SimEntityExtensions.kInvalidEntityName;

                DebugUtility.TriggerErrorWithStackTrace($"[{debugName}] Attempt to get Entity's Blueprint failed. EntityIdentity: {blueprintDebugName}");
            }
            catch (Exception exception)
            {
                DebugUtility.TriggerErrorWithStackTrace($"[{debugName}] Exception thrown while getting Blueprint from Entity. Exception: {exception}");
            }

            // Reached after a failed or throwing lookup; the fallback blueprint is made with the
            // NoneEntity type and kNoBlueprintEntityName.
            return EntityBlueprint.Create<NoneEntity>(SimEntityExtensions.kNoBlueprintEntityName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static TElement GetSafeElementFromBlueprint<TElement, TEntity>(this Entity<TEntity> entity)
            where TElement : EntityBlueprintElement, new()
            where TEntity : EntityType
        {
            const string debugName = nameof(SimEntityExtensions.GetSafeElementFromBlueprint);

            try
            {
                // A null entity makes this line throw NullReferenceException, which the catch
                // reports, so a new TElement is still returned.
                if (entity.Blueprint.IsKnownElement<TElement>())
                {
                    var element = entity.Blueprint.GetElement<TElement>();
                    if (element is not null) return element;
                }

                string entityDebugInfo = entity is not null ? entity.Identify()
                                                            : SimEntityExtensions.kInvalidEntityName;

                DebugUtility.TriggerErrorWithStackTrace($"{debugName} Attempt to get Element<{typeof(TElement).Name}> from Entity: {entityDebugInfo} returned null, an element was generated for it.");
            }
            catch (Exception exception)
            {
                DebugUtility.TriggerErrorWithStackTrace($"{debugName} Exception thrown when accessing the blueprint to access Element<{typeof(TElement).Name}>, an element was generated for it. Exception: {exception}");
            }

            // The generated element is not added to the blueprint, so each failing call reports
            // again and returns a separate instance.
            return new TElement();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetEntityBlueprintDebugName<TEntity>(this Entity<TEntity> entity)
            where TEntity : EntityType
        {
            // Preference order: the display-name element's Value, then the blueprint Name, and
            // kNoBlueprintEntityName for a null entity or blueprint; no error is reported on any
            // path.
            var blueprint = entity?.Blueprint;
            if (blueprint is null)
            {
                return SimEntityExtensions.kNoBlueprintEntityName;
            }

            if (blueprint.TryGetElement<EntityDebugDisplayName<TEntity>>(out var entityElement))
            {
                return entityElement.Value;
            }

            return blueprint.Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EntityDebugDisplayName<TEntity> GetEntityDebugDisplayName<TEntity>(this Entity<TEntity> entity)
            where TEntity : EntityType
        {
            // A missing blueprint is reported and replaced by the fallback, so the element added
            // below may be stored on that fallback.
            EntityBlueprint blueprint = entity.GetSafeBlueprint();

            if (blueprint.TryGetElement<EntityDebugDisplayName<TEntity>>(out var entityElement))
            {
                return entityElement;
            }
            else
            {
                entityElement = new EntityDebugDisplayName<TEntity>();
                blueprint.AddElement(entityElement);  //so that we don't call try get repeatedly.
                string blueprintDebugName = blueprint != null ? blueprint.Name : SimEntityExtensions.kNoBlueprintEntityName;

                EntityLifetimeStage initialState = entity.LifetimeCurrentPhase;
                // Reads the state machine through the safe element lookup, so an entity without a
                // blueprint gets a generated element here.
                EntityLifetimeStage idleStage = entity.GetSafeElementFromBlueprint<SimEntityFiniteStateMachine, TEntity>().IdleStage;
                // A mismatch only logs, and the new element is returned either way.
                if (initialState != idleStage)
                {
                    DebugUtility.LogError($"Calling 'GetEntityDebugDisplayName' on entity: \"{blueprintDebugName}\" (ID: {entity.EntityID}), but it isn't an Idle entity! Returning what we have, please adjust your calling code. The state of this entity is '{initialState.Stage}'");
                }
                return entityElement;
            }
        }
    }
}
