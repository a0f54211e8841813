/*
 * Creates a trigger volume entity as a child of the principal and records what it created so that
 * Undo can detach the trigger data later. OnNewState takes the provider's serialized definition
 * and allocates the containers that OnExecute fills. OnExecute picks the owning entity, builds the
 * trigger data and the entity, links the entity to its parent and, for capsules, seeds the shape
 * vertices and movement locations. Undo walks the recorded entities and removes this state's
 * trigger data from each one that still resolves. GetChecksum folds the definition's filters,
 * trigger flags, conditions and effects into the state hash.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Physics;
using Carbon.Simulation.Data;
using Real = Carbon.Core.Numerics.Q64.Real;
using Vector2 = Carbon.Core.Numerics.Q64.Vector2;

#endregion

namespace Carbon.Simulation
{
    /// <summary>
    /// Action that adds a persistent trigger volume around an entity.
    /// </summary>
    public partial class AddTriggerVolumeAction : PrincipalActionBase<AddTriggerVolumeAction.State, AddTriggerVolumeActionProvider>, IUndoAction
    {
        public partial class State : ActionStateContainer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetChecksum()
            {
                // Each field is mixed in as hash * 23 + value inside unchecked, so overflow wraps
                // instead of throwing. For example, a base of 7 followed by the values 2 and 5
                // gives (7*23+2)*23+5 = 3754, so the order of the additions matters.
                var hash = base.GetChecksum();
                unchecked
                {
                    var triggerVolumeTriggerData = SerializedTriggerVolumeDefinition;
                    var typedEventTrigger = triggerVolumeTriggerData.EventTriggers.DefaultTrigger;
                    var conditions = triggerVolumeTriggerData.EventTriggers.DefaultTrigger.SimEventConditions;
                    var effects = triggerVolumeTriggerData.EventTriggers.DefaultTrigger.SimEffects;

                    hash = (hash * 23) + triggerVolumeTriggerData.OwningEntityFilter.GetHashCode();
                    hash = (hash * 23) + triggerVolumeTriggerData.TargetEntityFilter.GetHashCode();
                    hash = (hash * 23) + typedEventTrigger.AffectedType.GetHashCode();

                    hash = (hash * 23) + typedEventTrigger.WhiteListMode.GetHashCode();
                    hash = (hash * 23) + typedEventTrigger.IsRepeatable.GetHashCode();

                    hash = (hash * 23) + typedEventTrigger.RepetitionCount.GetHashCode();

                    // A null condition or effect collection adds nothing. A non-null one adds each
                    // element's hash in enumeration order.
                    if (conditions != null)
                    {
                        using (var conditionEnumerator = conditions.GetEnumerator())
                        {
                            while (conditionEnumerator.MoveNext())
                            {
                                var currentCondition = conditionEnumerator.Current;
                                hash = (hash * 23) + currentCondition.GetHashCode();
                            }
                        }
                    }

                    if (effects != null)
                    {
                        using (var enumerator = effects.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                var currentSimEffect = enumerator.Current;
                                hash = (hash * 23) + currentSimEffect.GetHashCode();
                            }
                        }
                    }
                }

                return hash;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public State()
            {
            }
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnNewState(State state)
        {
            base.OnNewState(state);

            // The definition is taken from the provider when the state is acquired, and OnExecute
            // and GetChecksum read it from the state afterwards.
            state.SerializedTriggerVolumeDefinition = ActionProvider.TriggerVolumeSerializableData;
            state.CreatedTriggerVolumeTriggerData = new TriggerVolumeTriggerData();
            state.CreatedTriggerVolumeEntities = new List<CachedEntity<Sim>>();
            state.IntermediateTriggerVolumeEntities = new TriggerVolumeTriggerData.TriggerVolumeEntityTargets();
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnReleaseStateContainer(State state)
        {
            // The fields are cleared before base.OnReleaseStateContainer runs, so a pooled state
            // keeps no references to entities or trigger data from its last use.
            state.SerializedTriggerVolumeDefinition = default;

            state.CreatedTriggerVolumeEntities = null;
            state.CreatedTriggerVolumeTriggerData = null;
            state.IntermediateTriggerVolumeEntities = null;

            base.OnReleaseStateContainer(state);
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            var typedState = (State)state;

            // The principal is the default owner, and the persistent branch below replaces it.
            typedState.IntermediateTriggerVolumeEntities.SetOwningEntity(principal.ID, principal.IsCachedIDValid);

            // If our owning entity is dying, set an intermediary trigger volume to be it's owning entity to simulate
            // it staying around for the correct duration (ie. spell effects).
            if (ActionProvider.IsPersistentOnDeath)
            {
                var entityData = dependencies.GetEntityData(state.Thread.Entity);
                var removalData = entityData.Get<RemovalData>();
                var intermediaryOwnedTriggerVolumeEntity = EntityProcess.CreateNewEntity(SimEntityCreationPayload.SpawnPayload(removalData.OnDeath, true, SpawnLocation.Owner), true);
                var cachedOwnedTriggerVolumeEntity = new CachedEntity<Sim>(intermediaryOwnedTriggerVolumeEntity);
                state.CreatedTriggerVolumeEntities.Add(cachedOwnedTriggerVolumeEntity);
                typedState.IntermediateTriggerVolumeEntities.SetOwningEntity(cachedOwnedTriggerVolumeEntity);
            }

            // The trigger data pairs the chosen owner with the converted definition. This same
            // instance goes to the new entity and is later passed to RemoveTriggerVolumeData in
            // Undo.
            state.CreatedTriggerVolumeTriggerData.SetData(
                typedState.IntermediateTriggerVolumeEntities,
                typedState.SerializedTriggerVolumeDefinition.ToTriggerVolumeTriggerData());

            var triggerVolumeDefinition = new TriggerVolumeDefinition(
                typedState.SerializedTriggerVolumeDefinition.TriggerVolumeRange,
                typedState.SerializedTriggerVolumeDefinition.EntityTriggerVolumeShape);

            // The created entity is cached right away so that Undo can resolve it later through
            // EntityContainer.
            var entity = typedState.SerializedTriggerVolumeDefinition.ToEntity(Real.Zero, out _, false, triggerVolumeDefinition, typedState.CreatedTriggerVolumeTriggerData);
            var newCachedEntityTrigger = new CachedEntity<Sim>(entity);
            state.CreatedTriggerVolumeEntities.Add(newCachedEntityTrigger);

            // Add as child to owner.
            var triggerEntityData = entity.Data;
            var entityRelationshipData = triggerEntityData.Get<EntityRelationshipData>();

            // Both sides of the relationship are set: the trigger's parent is the principal, and
            // the principal's relationship data gains the trigger as a child.
            entityRelationshipData.ParentEntity.SetData(principal.ID, principal.IsCachedIDValid);
            EntityRelationshipData.AddChildOnCreation(principal.Data.Get<EntityRelationshipData>(), entity.ID);

            // Cache parent position.
            if (typedState.SerializedTriggerVolumeDefinition.EntityTriggerVolumeShape == EntityTriggerVolumeShape.Capsule)
            {
                var transformData = triggerEntityData.Get<TransformData>();

                var parentTransformData = principal.Data.Get<TransformData>();

                // The five points are spaced by 2π/5. i = 0 gives angle 0, i = 1 gives 2π/5 (72
                // degrees) and i = 4 gives 8π/5 (288 degrees), so the vertices go once around the
                // circle without repeating the start.
                const int numCapsulePoints = 5;
                transformData.CapListVertices = new Vector2[numCapsulePoints];
                for (int i = 0; i < numCapsulePoints; i++)
                {
                    transformData.CapListVertices[i] = Vector2.AngleToVector(Real.Two * Real.Pi * i / numCapsulePoints);
                }

                // Make sure our new trigger volume doesn't miss our nearby objects.
                transformData.LastMovementTargetLocation = parentTransformData.LastMovementTargetLocation;
                // Both the target and the initial location come from the parent, so the pair stays
                // consistent for the new entity.
                transformData.LastMovementInitialLocation = parentTransformData.LastMovementInitialLocation;
            }

            return ActionResult.SuccessResult;
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUndoAction.Undo(ActionStateContainer state)
        {
            var typedState = (State)state;
            var createdTriggerVolumeEntities = typedState.CreatedTriggerVolumeEntities;
            var addTriggerVolumeTriggerData = typedState.CreatedTriggerVolumeTriggerData;
            // If either list is null, as after OnReleaseStateContainer, Undo does nothing.
            if (createdTriggerVolumeEntities == null ||
                addTriggerVolumeTriggerData == null)
            {
                return;
            }

            using (var enumerator = createdTriggerVolumeEntities.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    // Entities that no longer resolve come back as Entity<Sim>.Null and are
                    // skipped.
                    var triggerVolumeEntity = enumerator.Current.Resolve(EntityContainer);

                    if (triggerVolumeEntity == Entity<Sim>.Null)
                    {
                        continue;
                    }

                    // Only this state's own trigger data instance is passed for removal, so other
                    // trigger data on the same entity is left alone.
                    var triggerVolumeData = triggerVolumeEntity.Data.Get<TriggerVolumeData>();
                    triggerVolumeData.RemoveTriggerVolumeData(addTriggerVolumeTriggerData);
                }
            }
        }
    }
}
