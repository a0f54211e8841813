/*
 * Runs on every simulation step over each entity that has an activation component and decides
 * whether that entity activates. An entity is skipped when it has reached its maximum activations
 * or is already active. Otherwise the requirement chosen by its activation count is checked
 * through the bound validator, and on success the entity activates with its action run.
 * OnInitialize must run first, because it stores the entity process that is passed on as the event
 * broadcaster.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Carbon.Attributes;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
    /// <summary>
    /// Activates each entity with activation attributes once the requirement for its next
    /// activation holds, up to its maximum activations, running its activation action.
    /// </summary>
    public sealed class EntityActivationProcessor : SimProcessorBase, IUse<IFrameController>, IUse<RequirementValidator<Sim>>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public EntityActivationProcessor()
        {
            mProcessEntityActivationDelegate = ProcessActivatableEntity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
            EntityActivationComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // The time advances before the entities are checked, so a failure in this step records
            // the new time. With 20 ticks per second, each step adds 0.05.
            mEffectiveTime += mDeltaTime;
            foreach (Entity<Sim> entity in entityProcess.EntitySystem.Query().HasAll<EntityActivationComponent>())
            {
                mProcessEntityActivationDelegate(entity, consistencyRecord);
            }
        }

        #region Private Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessActivatableEntity(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            EntityActivationComponent entityActivationComponent = entity.GetComponent<EntityActivationComponent>();

            EntityActivationAttributes attributes = entityActivationComponent.Attributes;
            // Once the entity has activated MaximumActivations times, it is never checked again.
            if (attributes.UseMaximumActivations && entityActivationComponent.ActivationCount >= attributes.MaximumActivations)
            {
                return;
            }

            // An active entity waits to be deactivated before it can activate again.
            if (EntityActivationHelper.IsActive(entity, entityActivationComponent))
            {
                return;
            }

            // attribute requirement
            Reference<RequirementBase>[]  requirements = attributes.ActivationRequirements;
            // With three requirements, activation counts 0, 1 and 2 pick entries 0, 1 and 2, and
            // any higher count keeps picking entry 2.
            RequirementBase selectedRequirement = GetRequirementAtCountOrLastIndex(requirements, entityActivationComponent.ActivationCount);
            // The check passes when there is no requirement or no validator is bound. The
            // requirement is evaluated only when both are present, with the entity as the context
            // subject.
            bool result = selectedRequirement == null || mRequirementValidator == null
                || RequirementHelper<Sim>.CheckRequirements(mRequirementValidator, new RequirementContext<Sim>(entity), selectedRequirement);
            // While the requirement fails, the time of the last failed check is kept.
            if (!result)
            {
                entityActivationComponent.ActivationTime = mEffectiveTime;
                return;
            }

            // activate
            EntityActivationHelper.ActivateCapturableEntity(entity, entityActivationComponent, false, true, mEntityProcess);
        }

        /// <summary>
        /// Returns the requirement at the activation count; once the list runs out, the last one.
        /// An empty or missing list gives null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RequirementBase GetRequirementAtCountOrLastIndex(Reference<RequirementBase>[] requirements, int activationCount)
        {
            // A null array and an empty array are treated the same, so an entity without
            // requirements activates as soon as the earlier checks allow it.
            if (requirements == null || requirements.Length == 0)
            {
                return null;
            }

            int requirementCount = requirements.Length;
            int index = activationCount < requirementCount ? activationCount : requirementCount - 1;
            // An unset entry also gives null, which the caller counts as a pass.
            return requirements[index]?.Resolved;
        }


        #endregion

        #region Fields and Constants

        Real mDeltaTime;
        Real mEffectiveTime;
        RequirementValidator<Sim> mRequirementValidator;
        EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        readonly Action<Entity<Sim>, IConsistencyRecord> mProcessEntityActivationDelegate;
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IFrameController>.Bind(IFrameController service) => mDeltaTime = Real.One / service.TicksPerSecond;

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IFrameController>.Unbind(IFrameController service) { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RequirementValidator<Sim>>.Bind(RequirementValidator<Sim> service) => mRequirementValidator = service;

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<RequirementValidator<Sim>>.Unbind(RequirementValidator<Sim> service) => mRequirementValidator = null;
    }
}
