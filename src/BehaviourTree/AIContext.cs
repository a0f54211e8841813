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

        /// <summary>
        /// The context of an entity that runs its tree before its validator and process are given.
        /// </summary>
        public AIContext(Entity<Sim> entity, TeamMap teamMap)
        {
            mEntity = entity;
            mTeamMap = teamMap;
        }

        /// <summary>
        /// The group side of the context: the tree the group runs.
        /// </summary>
        public AIGroupContext AIGroup { get; } = new AIGroupContext();

        public sealed class AIGroupContext
        {
            public AIBehaviourTreeAttributes BehaviourTreeAttributes;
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
