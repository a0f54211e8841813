using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;

namespace Carbon.Simulation.BehaviourTree
{
    /// <summary>
    /// Per-entity data handed to behaviour-tree nodes: the entity, the requirement validator, the
    /// entity process and the team map.
    /// </summary>
    public sealed class AIContext : ContextBase
    {
        private Entity<Sim> mEntity;
        private RequirementValidator<Sim> mValidator;
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        private TeamMap mTeamMap;

        public Entity<Sim> Entity
        {
            get
            {
                return mEntity;
            }
            set
            {
                mEntity = value;
            }
        }

        public RequirementValidator<Sim> RequirementValidator
        {
            get
            {
                return mValidator;
            }
            set
            {
                mValidator = value;
            }
        }

        public EntityProcess<Sim, SimCreationPayload> EntityProcess
        {
            get
            {
                return mEntityProcess;
            }
            set
            {
                mEntityProcess = value;
            }
        }

        /// <summary>
        /// The pooled delegates the nodes hand to the orders they give.
        /// </summary>
        public DelegatePoolService DelegatePoolService { get; } = new DelegatePoolService();

        public TeamMap TeamMap
        {
            get
            {
                return mTeamMap;
            }
            set
            {
                mTeamMap = value;
            }
        }

        public AIContext(Entity<Sim> entity, RequirementValidator<Sim> validator, EntityProcess<Sim, SimCreationPayload> entityProcess, TeamMap teamMap)
        {
            mEntity = entity;
            mValidator = validator;
            mEntityProcess = entityProcess;
            mTeamMap = teamMap;
        }

        /// <summary>
        /// Requirements are checked by the validator against this context's entity.
        /// </summary>
        public override bool Validate(RequirementBase requirement)
        {
            return mValidator.CheckRequirementsSatisfied(new RequirementContext<Sim>(mEntity), requirement);
        }
    }
}
