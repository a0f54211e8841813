/*
 * Counts completed structure upgrades per player. Each tech-modified event whose tech was added
 * and is now completed adds one to the owning commander's slot. The event is skipped when the
 * owner is itself a commander, is None, or is a headquarters still at tier 0.
 */
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class StructureUpgradeStatUpdater : SimPerPlayerStatUpdaterBase<StructureUpgradeStatAttributes>
    {
        public StructureUpgradeStatUpdater(StructureUpgradeStatAttributes attributes) 
            : base(attributes) { }

        #region System Bindings
        protected sealed override void OnBindEventSystem(IEventSystem service)
        {
            service.AddHandler<TechModifiedEvent<Sim>>(OnTechModifiedEvent);
        }
        protected sealed override void OnUnbindEventSystem(IEventSystem service)
        {
            service.RemoveHandler<TechModifiedEvent<Sim>>(OnTechModifiedEvent);
        }
        #endregion

        #region Event Handling
        private void OnTechModifiedEvent(TechModifiedEvent<Sim> ev)
        {
            Entity<Sim> techOwner = ev.TechOwner;
            // Tech owned directly by a commander entity is skipped; counts go to the commander
            // found through ownership below.
            if (techOwner.HasComponent<Commander<Sim>>())
            {
                return;
            }
            TechState currentTechState = ev.CurrentTechState;
            Carbon.Core.ModificationOperation techModifyOperation = ev.TechModifyOperation;
            if (currentTechState == TechState.Completed 
                && techModifyOperation == Carbon.Core.ModificationOperation.Add)
            {
                if (!IsNewHQ(techOwner) && techOwner != Entity<Sim>.None)
                {
                    AddToCount(techOwner, CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(techOwner), mAttributes.EntityFilter, Real.One);
                }
            }
        }
        /// <summary>
        /// An entity counts as a new headquarters only if it carries the configured HQ tag and has
        /// a tier component at tier level 0; a missing tags or tier component gives false, so the
        /// upgrade is counted.
        /// </summary>
        private bool IsNewHQ(Entity<Sim> entity)
        {
            bool isBaseStructureTier0 = false;
            TagsComponent<Sim> statTargetTagsComponent = entity.GetComponent<TagsComponent<Sim>>();
            if (statTargetTagsComponent != null && statTargetTagsComponent.Contains(mAttributes.HQTag))
            {
                TierTechComponent<Sim> tierTechComponent = entity.GetComponent<TierTechComponent<Sim>>();
                if (tierTechComponent != null)
                {
                    isBaseStructureTier0 = tierTechComponent.CurrentTier.TierLevel == 0;
                }
            }
            return isBaseStructureTier0;
        }
        #endregion
    }
}
