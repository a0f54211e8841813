/*
 * Counts, per player, finished productions of tier techs. The constructor flattens every tier of
 * every configured tier-tech attribute into one list of techs. Each production-finished event
 * whose blueprint produces one of those techs then adds one to the slot of the producer's
 * commander.
 */
using System.Collections.Generic;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class UnitUpgradeCountStatUpdater : SimPerPlayerStatUpdaterBase<UnitUpgradeCountStatAttributes>
    {
        /// <summary>
        /// Built once in the constructor and read only by IsUpgradeUnits.
        /// </summary>
        private List<TechAttributes> mTechAttrList;
        public UnitUpgradeCountStatUpdater(UnitUpgradeCountStatAttributes attributes) 
            : base(attributes)
        {
            mTechAttrList = new List<TechAttributes>();
            foreach (Carbon.Attributes.Reference<Carbon.Simulation.Data.TierTechAttributes> techAttrReference in attributes.TierTechAttrs)
            {
                foreach (TierTech tierTech in ((Carbon.Simulation.Data.TierTechAttributes)techAttrReference).Tiers)
                {
                    // The Contains check keeps a tech shared by several tiers or tier-tech
                    // attributes from being listed twice.
                    if (!mTechAttrList.Contains((TechAttributes)tierTech.Tech))
                    {
                        mTechAttrList.Add((TechAttributes)tierTech.Tech);
                    }
                }
            }
        }
        #region Dependency Binding Methods
        protected sealed override void OnBindEventSystem(IEventSystem service)
        {
            service.AddHandler<ProductionFinishedEvent<Sim>>(OnProductionFinishedEvent);
        }
        protected sealed override void OnUnbindEventSystem(IEventSystem service)
        {
            service.RemoveHandler<ProductionFinishedEvent<Sim>>(OnProductionFinishedEvent);
        }
        #endregion

        #region Event Handling
        private void OnProductionFinishedEvent(ProductionFinishedEvent<Sim> ev)
        {
            // The producer, not the created entity, is the filter subject, and a None producer is
            // skipped.
            if(IsUpgradeUnits(ev.BlueprintUsedForCreatedEntity))
            {
                Entity<Sim> producer = ev.Producer;
                if(producer != Entity<Sim>.None)
                {
                    Entity<Sim> commanderForProducer = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(producer);
                    AddToCount(producer, commanderForProducer, mAttributes.EntityFilter, Real.One);
                }
            }
        }
        private bool IsUpgradeUnits(EntityBlueprint blueprint)
        {
            bool isUpgradeUnits = false;
            if (blueprint == null)
            {
                return isUpgradeUnits;
            }
            ProduceTechAttributes training = blueprint.GetElement<ProduceTechAttributes>();
            if (training != null && training.TechToProduce != null)
            {
                foreach(TechAttributes techAttr in mTechAttrList)
                {
                    // A blueprint matches when its tech-to-produce reference ID equals a listed
                    // tech's ID; a null blueprint, or one without ProduceTechAttributes or a tech
                    // to produce, is never counted.
                    if(training.TechToProduce.ReferenceID == techAttr.ID)
                    {
                        isUpgradeUnits = true;
                        break;
                    }
                }
            }
            return isUpgradeUnits;
        }
        #endregion
    }
}
