using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;
using Carbon.Attributes;

namespace Carbon.Simulation
{
    public sealed class EntityActivationProcessor : SimProcessorBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            entityProcess.ForEach(mProcessEntityActivationDelegate, consistencyRecord);
        }

        #region Private Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessActivatableEntity(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            EntityActivationComponent entityActivationComponent = entity.GetComponent<EntityActivationComponent>();

            EntityActivationAttributes attributes = entityActivationComponent.Attributes;
            // Once the entity has activated MaxActivationCount times, it is never checked again.
            if (entityActivationComponent.ActivationCount >= attributes.MaxActivationCount)
            {
                return;
            }

            // attribute requirement
            Reference<RequirementBase>[]  requirements = attributes.Requirements;
            // The requirement checked is chosen by how many activations have already happened.
            RequirementBase selectedRequirement = GetRequirementAtCountOrLastIndex(requirements, entityActivationComponent.ActivationCount);
            StreamingLogResult result = mRequirementValidator.ValidateRequirement(selectedRequirement, entity, null, mDeltaTime);
            // While the requirement fails, the start time keeps moving forward. The delay is
            // therefore counted from the last frame on which the requirement failed, so the
            // requirement must hold continuously for the whole delay.
            if (result != StreamingLogResult.Success)
            {
                entityActivationComponent.ActivationTime = Sim.EffectiveTime;
                return;
            }

            Real delay = attributes.Delay != null ? attributes.Delay.Value : Real.Zero;
            if (delay > Real.Zero)
            {
                Real activationTime = entityActivationComponent.ActivationTime;
                // Half a tick of tolerance lets the activation fire on the tick closest to the
                // delay. Example: with a delay of 2 and a tick of 0.1, it fires once the elapsed
                // time reaches 1.95.
                if (Sim.EffectiveTime - activationTime < (delay - mDeltaTime / 2))
                {
                    return;
                }
            }

            // activate
            Real activationTimeBroadcast = entity.SimTime == Real.Zero ? entity.SimTime + mDeltaTime : entity.SimTime;
            EntityActivationHelper.ActivateCapturableEntity(entity, entityActivationComponent, false, true, mEntityProcess);

            ActivationTimeComponent activationTimeComponent = entity.GetComponent<ActivationTimeComponent>();
            activationTimeComponent.ActivationTime = activationTimeBroadcast;
        }

        /// <summary>
        /// Returns the requirement whose ActivationCount matches the count. If none matches, it
        /// returns the one with the highest ActivationCount. An empty array gives null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RequirementBase GetRequirementAtCountOrLastIndex(Reference<RequirementBase>[] requirements, int activationCount)
        {
            const int invalidRequirementId = -1;
            RequirementBase selectedRequirement = null;
            int requirementId = invalidRequirementId;
            int requirementCount = requirements.Length;
            for (int index = 0; index < requirementCount; ++index)
            {
                RequirementBase requirement = requirements[index].Get(mEntityProcess);
                if (requirement.ActivationCount == activationCount)
                {
                    selectedRequirement = requirement;
                    break;
                }

                // This tracks the highest ActivationCount as a fallback for counts beyond the last
                // defined stage.
                if (requirement.ActivationCount > requirementId)
                {
                    requirementId = requirement.ActivationCount;
                    selectedRequirement = requirement;
                }
            }

            return selectedRequirement;
        }


        #endregion

        #region Fields and Constants

        readonly Real mDeltaTime;
        readonly RequirementValidator<Sim> mRequirementValidator;
        EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        readonly Action<Entity<Sim>, IConsistencyRecord> mProcessEntityActivationDelegate;
        #endregion
    }
}
