using System;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Simulation.BehaviourTree;

namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Processes all entities embedding a <see cref="AIBehaviourTreeAttributes" />.
    /// </summary>
    public sealed class BehaviourTreeProcessor : SimProcessorBase, IUse<BehaviourTreeProviderService<AIContext>>, IUse<INodeResultConsumer<AIContext>>, IUse<TeamMap>
    {
        private BehaviourTreeProviderService<AIContext> mBehaviourTreeService;
        private SimRequirementValidator mRequirementValidator;
        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;
        private INodeResultConsumer<AIContext> mNodeResultConsumer;
        /// <summary>
        /// Delegate for the per-entity walk, held in a field so DoProcess passes the same instance
        /// every tick instead of creating a new one.
        /// </summary>
        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessBehaviourTreeDelegate;
        private TeamMap mTeamMap;

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess = entityProcess;
            // The requirement validator is built from the lifetime event, so this subscription
            // must exist before any entity is created.
            mEntityProcess.EventManager.Subscribe<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            mEntityProcess.EventManager.Unsubscribe<EntityLifetimeStageEvent<Sim>>(EntityLifetimeStageEventHandler);
            mEntityProcess = null;
            // Nulling the validator here means DoProcess must not run after shutdown, since it
            // calls through the validator.
            mRequirementValidator = null;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Runs ProcessBehaviourTree once for each entity the validator matches, meaning each
            // entity with AIBehaviourTreeAttributes.
            mRequirementValidator.EntityWalk(mProcessBehaviourTreeDelegate);
        }

        /// <summary>
        /// Ticks one entity's tree: resolves its first tree, walks fallback trees while
        /// preconditions fail, then sets the cooldown from the result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessBehaviourTree(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            // Taken by ref so that setting FirstTree writes into the component itself, not a copy.
            ref var behaviourTree = ref entity.GetComponent<AIBehaviourTreeAttributes>();
            var currentTick = Engine<Sim>.Get<TimeKeeper>().Ticks;

            // The first tree is resolved lazily on the first tick and cached on the component
            // after that.
            if (!behaviourTree.FirstTree.IsValid)
            {
                var firstTree = mBehaviourTreeService.GetBehaviourTree(behaviourTree.InitialBehaviourTree);
                behaviourTree.FirstTree = firstTree.AsInterface();
            }

            var dormant = entity.ContainsComponent<DormantComponent>();

            AIContext context;
            BehaviourTreeHost treeHost;

            // Dormant entities reuse their stored context and host instead of building a new
            // context each tick.
            if (dormant)
            {
                ref var stagedBehaviourTreeHost = ref entity.GetComponent<DormantBehaviourTreeHostComponent>().BehaviourTreeHost;
                context = stagedBehaviourTreeHost.Context;
                treeHost = stagedBehaviourTreeHost.Host;
            }
            else
            {
                context = new AIContext(entity, mTeamMap.GetMap(), consistencyRecord);
                treeHost = new BehaviourTreeHost(behaviourTree.FirstTree, context);
            }
            
            // Each failed precondition passes on to the tree named by PassOnBehaviourTree; the
            // loop ends at an invalid tree or a passing precondition, and a cycle of failing trees
            // would never end.
            while (treeHost.BehaviourTree.IsValid && treeHost.BehaviourTree.Precondition(context) == NodeCompletionStatus.Fail)
            {
                var behaviourTreeAttributes = treeHost.BehaviourTree.BehaviourTreeAttributes<AIContext>();
                var nextBehaviourTree = mBehaviourTreeService.GetBehaviourTree(behaviourTreeAttributes.PassOnBehaviourTree);
                treeHost = new BehaviourTreeHost(nextBehaviourTree.AsInterface(), context);
            }

            // clean previous state
            context.ClearState();

            // When the fallback chain ends on an invalid tree, nothing runs and no cooldown
            // changes.
            if (treeHost.BehaviourTree.IsValid)
            {
                // execute tree
                treeHost.BehaviourTree.Tick(context, consistencyRecord);
                
                switch (context.NodeCompletionStatus)
                {
                    case NodeCompletionStatus.Fail:
                        break;
                    case NodeCompletionStatus.Success:
                        // Success starts the cooldown; for example, tick 100 with Cooldown 30 sets
                        // the end tick to 130.
                        context.BehaviourTreeAttributes.CoolDownEndTick = currentTick + context.BehaviourTreeAttributes.Cooldown;
                        break;
                    case NodeCompletionStatus.Running:
                        // A running tree keeps its end tick at the current tick, so no cooldown
                        // builds up while it works.
                        context.BehaviourTreeAttributes.CoolDownEndTick = currentTick;
                        break;
                    default:
                        // Any status outside Fail, Success and Running throws rather than being
                        // ignored.
                        throw new ArgumentOutOfRangeException();
                }
            }
            
            // Dormant entities have their tree state reset and their results are never consumed,
            // so they leave no effect on the simulation.
            if (dormant)
            {
                treeHost.BehaviourTree.ResetBehaviourTreeState();
            }
            else
            {
                mNodeResultConsumer.Consume(context, consistencyRecord);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntityLifetimeStageEventHandler(EntityLifetimeStageEvent<Sim> ev)
        {
            // The validator is rebuilt on every entity creation so its matching set includes the
            // new entity.
            if (ev.Stage == EntityLifetimeStage.Created)
            {
                mRequirementValidator = mEntityProcess.NewRequirementValidator()
                                                      .Has<AIBehaviourTreeAttributes>()
                                                      .Build();
            }
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<BehaviourTreeProviderService<AIContext>>.Bind(BehaviourTreeProviderService<AIContext> service)
        {
            mBehaviourTreeService = service;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<BehaviourTreeProviderService<AIContext>>.Unbind(BehaviourTreeProviderService<AIContext> service)
        {
            mBehaviourTreeService = null;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<INodeResultConsumer<AIContext>>.Bind(INodeResultConsumer<AIContext> service)
        {
            mNodeResultConsumer = service;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<INodeResultConsumer<AIContext>>.Unbind(INodeResultConsumer<AIContext> service)
        {
            mNodeResultConsumer = null;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<TeamMap>.Bind(TeamMap service)
        {
            mTeamMap = service;
        }

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<TeamMap>.Unbind(TeamMap service)
        {
            mTeamMap = null;
        }
    }
}
