/*
 * Accumulates a stat separately for each player slot and turns changed slots into queued samples.
 * Slots are created when the commanders-initialized event arrives, with one value and one dirty
 * flag per commander, keeping the two collections index-aligned. Subclasses subscribe to their own
 * events through the bind hooks and call AddToCount or AddToScore. These filter the subject, map
 * its commander to a slot, add the value and mark the slot dirty. OnProduceSamples later enqueues
 * one sample per dirty slot.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
    public abstract class SimPerPlayerStatUpdaterBase<TStatAttributes> : StatUpdaterBase<TStatAttributes, PerPlayerStatSample>,
        IUse<IEventSystem>, IUse<RequirementValidator<Sim>>, IUse<PlayerSlotManager>
        where TStatAttributes : StatAttributesBase
    {
        // Dependencies
        protected RequirementValidator<Sim> mRequirementValidator;
        protected PlayerSlotManager mPlayerSlotManager;
        #region Dependencies Binding
        void IUse<IEventSystem>.Bind(IEventSystem service)
        {
            // The base handles slot setup itself, then lets the subclass add its handlers; Unbind
            // removes them in the same order.
            service.AddHandler<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent);
            OnBindEventSystem(service);
        }
        void IUse<IEventSystem>.Unbind(IEventSystem service)
        {
            service.RemoveHandler<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent);
            OnUnbindEventSystem(service);
        }
        void IUse<RequirementValidator<Sim>>.Bind(RequirementValidator<Sim> service)
        {
            mRequirementValidator = service;
        }
        void IUse<RequirementValidator<Sim>>.Unbind(RequirementValidator<Sim> service)
        {
            mRequirementValidator = null;
        }
        void IUse<PlayerSlotManager>.Bind(PlayerSlotManager service)
        {
            mPlayerSlotManager = service;
        }
        void IUse<PlayerSlotManager>.Unbind(PlayerSlotManager service)
        {
            mPlayerSlotManager = null;
        }
        #endregion
        // Property Members
        protected readonly Collection<Real> mPerPlayerValues = new Collection<Real>(6);
        /// <summary>
        /// Both collections grow only in OnSlotCommandersInitializedEvent, one entry each per
        /// commander, so index i in each refers to the same player slot.
        /// </summary>
        protected readonly Collection<bool> mPerPlayerDirtyStatuses = new Collection<bool>(6);

        #region Constructor
        protected SimPerPlayerStatUpdaterBase(TStatAttributes attributes)
            : base(attributes)
        {
        }
        #endregion

        #region State Querists
        protected virtual void OnBindEventSystem(IEventSystem service)
        {
        }
        protected virtual void OnUnbindEventSystem(IEventSystem service)
        {

        }
        public override bool IsDirty()
        {
            // True when any slot has a change not yet sampled; with no slots it is false.
            for (int i = 0; i < mPerPlayerDirtyStatuses.Count; ++i)
            {
                if (mPerPlayerDirtyStatuses[i] == true)
                {
                    return true;
                }
            }
            return false;
        }
        public override Real GetValue()
        {
            // Sums all slots; for example, slot values 3 and 5 give 8. With no slots the result is
            // zero.
            if (mPerPlayerValues.Count > 0)
            {
                Real value = Real.Zero;
                foreach (Real playerValue in mPerPlayerValues)
                {
                    value += playerValue;
                }
                return value;
            }
            return Real.Zero;
        }
        public sealed override Real GetValueForPlayer(int playerSlotIndex)
        {
            return mPerPlayerValues[playerSlotIndex];
        }
        #endregion

        #region Message Production Helpers
        protected sealed override void OnProduceSamples()
        {
            for (int playerIndex = 0; playerIndex < mPerPlayerDirtyStatuses.Count; ++playerIndex)
            {
                if (mPerPlayerDirtyStatuses[playerIndex] == true)
                {
                    PerPlayerStatSample playerSample = new PerPlayerStatSample(playerIndex, mPerPlayerValues[playerIndex]);
                    // A slot stays dirty if the buffer refuses the sample, so it is tried again on
                    // the next call; the sample carries the slot's running total, not the change
                    // since the last sample.
                    if (mBuffer.Enqueue(playerSample))
                    {
                        mPerPlayerDirtyStatuses[playerIndex] = false;
                    }
                }
            }
        }
        #endregion

        #region Helper Methods
        protected bool SubjectPassesFilter(Entity<Sim> subject, Entity<Sim> commander, RequirementBase filter)
        {
            // A null filter lets every subject through; otherwise the requirement is checked
            // against a context of subject and commander.
            if(filter == null)
            {
                return true;
            }
            RequirementContext<Sim> requirementContext = new RequirementContext<Sim>(subject, commander);
            return RequirementHelper<Sim>.CheckRequirements(mRequirementValidator, requirementContext, filter, true, true);
        }
        protected virtual void AddToCount(Entity<Sim> subject, Entity<Sim> commander, RequirementBase filter, Real count)
        {
            TryModifyPerPlayerValue(subject, commander, filter, count);
        }
        protected virtual void AddToScore(Entity<Sim> subject, Entity<Sim> commander, RequirementBase filter, WeightedEntityBlueprintMap weightMap)
        {
            // The subject must have an initialization component; the weight defaults to 1 and is
            // replaced by the map entry for its blueprint when one exists.
            EntityBlueprint blueprint = subject.GetComponent<EntityInitializationComponent<Sim>>().Blueprint;
            Real weight = Real.One;
            if (weightMap.TryGetValue(blueprint, out WeightedEntityBlueprintEntry entryResult))
            {
                weight = entryResult.Weight;
            }
            TryModifyPerPlayerValue(subject, commander, filter, weight);
        }
        private void TryModifyPerPlayerValue(Entity<Sim> subject, Entity<Sim> commander, RequirementBase filter, Real value)
        {
            // A change is dropped when there is no commander, when the filter fails, or when the
            // commander maps to no slot (index -1).
            if (commander == Entity<Sim>.None)
            {
                return;
            }
            if (SubjectPassesFilter(subject, commander, filter) == false)
            {
                return;
            }
            int playerSlotIndex = mPlayerSlotManager.GetPlayerSlotByControlEntity(commander);
            if (playerSlotIndex != -1)
            {
                if (mAttributes.RoundValue)
                {
                    // Rounding applies to the increment before it is added; for example, a weight
                    // of 2.6 adds 3 when RoundValue is set.
                    value = Real.Round(value);
                }
                mPerPlayerValues[playerSlotIndex] += value;
                mPerPlayerDirtyStatuses[playerSlotIndex] = true;
            }
        }
        #endregion

        #region Event Handling
        private void OnSlotCommandersInitializedEvent(SlotCommandersInitializedEvent ev)
        {
            // Slots are appended after any existing ones, one per initialized commander.
            for(int i = 0; i < ev.SlotInitializedCommanders.Count; ++i)
            {
                mPerPlayerValues.Add(Real.Zero);
                mPerPlayerDirtyStatuses.Add(false);
            }
        }
        #endregion
    }
}
