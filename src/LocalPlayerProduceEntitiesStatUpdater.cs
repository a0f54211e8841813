/*
 * Tracks, for the local player only, whether every entity it produces or queues for construction
 * carries a configured tag. Both event handlers apply the same check. An entity owned by the local
 * control entity that passes the requirement filter marks the updater dirty, and if it lacks the
 * tag or has no tags component, mOnlyFilterEntity is cleared. OnProduceSamples turns that flag
 * into a LocalPlayerStatSample in the buffer and clears the dirty mark only when the enqueue
 * succeeds. The handlers rely on the slot manager and requirement validator being bound.
 */
using System;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class LocalPlayerProduceEntitiesStatUpdater : StatUpdaterBase<LocalPlayerProduceEntitiesStatAttribute, LocalPlayerStatSample>, IUse<IEventSystem>, IUse<PlayerSlotManager>, IUse<RequirementValidator<Sim>>
    {
        #region Public Methods
        public LocalPlayerProduceEntitiesStatUpdater(LocalPlayerProduceEntitiesStatAttribute attribute)
        : base(attribute) { }
        
        void IUse<IEventSystem>.Bind(IEventSystem service)
        {
            // Both handlers are attached together here and removed together in Unbind.
            service.AddHandler<EntityProducedEvent>(OnEntityProducedEvent);
            service.AddHandler<ConstructionEnqueuedEvent>(OnConstructionEnqueuedEvent);
        }

        void IUse<IEventSystem>.Unbind(IEventSystem service)
        {
            service.RemoveHandler<EntityProducedEvent>(OnEntityProducedEvent);
            service.RemoveHandler<ConstructionEnqueuedEvent>(OnConstructionEnqueuedEvent);
        }


        void IUse<PlayerSlotManager>.Bind(PlayerSlotManager service)
        {
            mPlayerSlotManager = service;
        }

        void IUse<PlayerSlotManager>.Unbind(PlayerSlotManager service)
        {
            mPlayerSlotManager = null;
        }

        void IUse<RequirementValidator<Sim>>.Bind(RequirementValidator<Sim> service)
        {
            mRequirementValidator = service;
        }

        void IUse<RequirementValidator<Sim>>.Unbind(RequirementValidator<Sim> service)
        {
            mRequirementValidator = null;
        }

        /// <summary>
        /// Nothing is written unless a relevant entity has arrived since the last successful
        /// sample.
        /// </summary>
        protected override void OnProduceSamples()
        {
            if (mDirty)
            {
                LocalPlayerStatSample statSample = new LocalPlayerStatSample(mOnlyFilterEntity);
                
                // If the buffer refuses the sample, mDirty stays true and a fresh sample is tried
                // on the next call.
                if (mBuffer.Enqueue(statSample))
                {
                    mDirty = false;
                }
            }
        }

        /// <summary>
        /// This reports pending work for the sampling step, not a change in any numeric value.
        /// </summary>
        public override bool IsDirty()
        {
            return mDirty;
        }

        /// <summary>
        /// The result travels only through samples, so the numeric value is always zero.
        /// </summary>
        public override Real GetValue()
        {
            return Real.Zero;
        }
        #endregion


        #region Private Methods

        /// <summary>
        /// A null filter lets every subject through. Otherwise the requirement check runs with the
        /// subject and the commander as its context.
        /// </summary>
        private bool SubjectPassesFilter(Entity<Sim> subject, Entity<Sim> commander, RequirementBase filter)
        {
            if (filter == null)
            {
                return true;
            }

            RequirementContext<Sim> requirementContext = new RequirementContext<Sim>(subject, commander);
            return RequirementHelper<Sim>.CheckRequirements(mRequirementValidator, requirementContext, filter, true, true);
        }
        
        private void OnEntityProducedEvent(EntityProducedEvent ev)
        {
            // Entities owned by other commanders are skipped completely, leaving both flags
            // unchanged.
            if (CommanderOwnershipHelper<Sim>.EntityIsOwnedByCommander(ev.ProducedEntity, mPlayerSlotManager.LocalControlEntity))
            {
                // A filtered-out entity changes neither flag, so it counts as neither tagged nor
                // untagged.
                if (!SubjectPassesFilter(ev.ProducedEntity, mPlayerSlotManager.LocalControlEntity, mAttributes.EntityFilter.Data))
                {
                    return;
                }
                
                if (ev.ProducedEntity.HasComponent<TagsComponent<Sim>>())
                {
                    TagsComponent<Sim> tagComp = ev.ProducedEntity.GetComponent<TagsComponent<Sim>>();
                    
                    // For example, if three units arrive and only the second lacks the tag, the
                    // flag stays true after the first and becomes false at the second. The tagged
                    // third unit does not restore it.
                    if (!tagComp.Contains(mAttributes.TagFilter))
                    {
                        mOnlyFilterEntity = false;
                    }
                }
                else
                {
                    // An entity without a tags component is treated the same as one missing the
                    // tag.
                    mOnlyFilterEntity = false;
                }
                // The dirty mark is set whether or not the tag matched, because any relevant
                // entity produces a new sample.
                mDirty = true;
            }
        }

        private void OnConstructionEnqueuedEvent(ConstructionEnqueuedEvent ev)
        {
            // Applies the same rules as the production handler, so queued and produced entities
            // feed the same flags.
            if (CommanderOwnershipHelper<Sim>.EntityIsOwnedByCommander(ev.QueuedEntityToConstruct, mPlayerSlotManager.LocalControlEntity))
            {
                if (!SubjectPassesFilter(ev.QueuedEntityToConstruct, mPlayerSlotManager.LocalControlEntity, mAttributes.EntityFilter.Data))
                {
                    return;
                }
                
                if (ev.QueuedEntityToConstruct.HasComponent<TagsComponent<Sim>>())
                {
                    TagsComponent<Sim> tagComp = ev.QueuedEntityToConstruct.GetComponent<TagsComponent<Sim>>();
                    
                    if (!tagComp.Contains(mAttributes.TagFilter))
                    {
                        mOnlyFilterEntity = false;
                    }
                }
                else
                {
                    mOnlyFilterEntity = false;
                }

                // A queued entity triggers a sample exactly as a produced one does.
                mDirty = true;
            }
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Set by either handler and cleared only by a successful enqueue in OnProduceSamples.
        /// </summary>
        private bool mDirty;
        private PlayerSlotManager mPlayerSlotManager;
        private RequirementValidator<Sim> mRequirementValidator;
        /// <summary>
        /// Starts true. The handlers only ever write false, and nothing in this class sets it back
        /// to true.
        /// </summary>
        private bool mOnlyFilterEntity = true;

        #endregion

    }
}
