using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Runs each entity's action collection once per sim frame, and also serves queued actions and
    /// starting actions. An entity's action collection is the action threads it runs
    /// (ActionCollectionComponent): a queued action gets a thread (run at once unless deferred),
    /// each frame every thread that is not done runs on with the frame's tick time, a done thread
    /// is terminated, and once none is left the collection completes as its completion event
    /// type asks. The processor creates the ActionDependencies the actions run with. Action
    /// threads and trigger contexts come from fixed pools, and running out of threads raises a
    /// consistency exception rather than dropping work.
    /// </summary>
    public class ActionCollectionProcessor : SimProcessorBase,
        IActionTriggerer<StartingActionsActionTriggerContext, StartingActionsActionTriggerParameters>,
        IUse<GameAttributes>,
        IUse<RTSGameMap>,
        IUse<DebugDraw>,
        IUse<RequirementValidator<Sim>>
    {
        [MethodImpl( MethodImplOptions.NoInlining )]
        void IUse<GameAttributes>.Bind( GameAttributes service )
        {
            // These can safely be considered constant once the sim is initialized.
            //
            mGameAttributes = service;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        void IUse<GameAttributes>.Unbind( GameAttributes service )
        {
            mGameAttributes = null;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        void IUse<RTSGameMap>.Bind( RTSGameMap service )
        {
            // These can safely be considered constant once the sim is initialized.
            //
            mRTSGameMap = service;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        void IUse<RTSGameMap>.Unbind( RTSGameMap service )
        {
            mRTSGameMap = null;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        void IUse<DebugDraw>.Bind( DebugDraw service )
        {
            mDebugDraw = service;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        void IUse<DebugDraw>.Unbind( DebugDraw service )
        {
            mDebugDraw = null;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        void IUse<RequirementValidator<Sim>>.Bind( RequirementValidator<Sim> service )
        {
            mRequirementValidator = service;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        void IUse<RequirementValidator<Sim>>.Unbind( RequirementValidator<Sim> service )
        {
            mRequirementValidator = null;
        }

        private static readonly Name sActionContextLabel = new Name( "ActionContext" );

        private ActionDependencies mActionDependencyContainer;

        private Real mTickLength;
        private Carbon.Core.Numerics.Q64.Random mRandomGenerator;

        private RequirementValidator<Sim> mRequirementValidator;
        private readonly DelegatePoolService mDelegateService = new DelegatePoolService();

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        /// <summary>
        /// The thread pool starts at 2000 and grows by 1000, but a null Reserve is still possible;
        /// every caller has to handle a null thread.
        /// </summary>
        private const int kActionThreadPoolSize = 2000;
        private const int kActionThreadPoolGrowth = 1000;
        private readonly StackPool<ActionThread> mActionThreadPool;

        /// <summary>
        /// Trigger contexts grow by only 10 at a time, which suits the usual one context per
        /// TriggerStartingActionsEvent.
        /// </summary>
        private const int kActionTriggerContextPoolSize = 2400;
        private const int kActionTriggerContextPoolGrowth = 10;
        private readonly StackPool<StartingActionsActionTriggerContext> mActionTriggerContextPool;

        /// <summary>
        /// The threads reserved from the pool, by handle, so a termination request finds its
        /// thread.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<ActionThread.ThreadHandle, ActionThread> mReservedThreads = new System.Collections.Generic.Dictionary<ActionThread.ThreadHandle, ActionThread>();

        /// <summary>
        /// A thread run when it was queued has used this frame's tick time already.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<ActionThread> mExecutedThisFrame = new System.Collections.Generic.HashSet<ActionThread>();

        private SimFrameNumber mCurrentSimFrame;

        private readonly Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessActionsDelegate;

        private GameAttributes mGameAttributes;
        private RTSGameMap mRTSGameMap;
        private DebugDraw mDebugDraw;

        [MethodImpl( MethodImplOptions.NoInlining )]
        public ActionCollectionProcessor()
            : base( SimProfilerCategory.Actions, nameof( ActionCollectionProcessor ) )
        {
            mActionThreadPool = new StackPool<ActionThread>( kActionThreadPoolSize, kActionThreadPoolGrowth );
            mActionTriggerContextPool = new StackPool<StartingActionsActionTriggerContext>( kActionTriggerContextPoolSize, kActionTriggerContextPoolGrowth );
            mProcessActionsDelegate = ProcessActions;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        protected override void DoProcess( EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord )
        {
            // Processing after shutdown would touch pools and services that OnShutdown has already
            // unbound.
            Assert.True( mEntityProcess != null );

            // The frame is taken from the simulation's head, so the requirement validator never
            // sees a stale frame.
            mCurrentSimFrame = ( (Sim.Simulation)entityProcess ).SimHead;

            entityProcess.EntitySystem.Query().HasAll<ActionCollectionComponent>().Do( mProcessActionsDelegate, entityProcess, consistencyRecord );

            mExecutedThisFrame.Clear();
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public override void OnInitialize( EntityProcess<Sim, SimCreationPayload> entityProcess )
        {
            mEntityProcess = entityProcess;

            // The action collections live as long as the process.
            ActionCollectionComponent.InitializePooledComponentID( entityProcess.EntitySystem, entityProcess.ComponentPools );

            entityProcess.AddHandler<EnqueueActionEvent>( EnqueueActionEventHandler );
            entityProcess.AddHandler<TerminateActionThreadEvent>( TerminateActionThreadEventHandler );
            entityProcess.AddHandler<SimTickStartEvent>( SimTickStartEventHandler );
            entityProcess.AddHandler<EntityLifetimeStageEvent<Sim>>( EntityLifetimeStageEventHandler );
            entityProcess.AddHandler<TriggerStartingActionsEvent>( TriggerStartingActionsEventHandler );
            entityProcess.AddHandler<ActionThreadTerminatedEvent>( ActionThreadTerminatedEventHandler );
            
            var sim = (SimulationBase)entityProcess;

            mCurrentSimFrame = ( (Sim.Simulation)entityProcess ).SimHead;
            mTickLength = sim.Settings.DeltaTime;
            mRandomGenerator = sim.SimRNG;

            // The services are bound by now (the deferred context binds them before the
            // processors are initialized), so the actions' dependencies can be made.
            mActionDependencyContainer = new ActionDependencies( mGameAttributes, mTickLength, mRandomGenerator, entityProcess, mRTSGameMap, mRequirementValidator, mProfiler, mDebugDraw, mDelegateService );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public override void OnShutdown( EntityProcess<Sim, SimCreationPayload> entityProcess )
        {
            entityProcess.RemoveHandler<EnqueueActionEvent>( EnqueueActionEventHandler );
            entityProcess.RemoveHandler<TerminateActionThreadEvent>( TerminateActionThreadEventHandler );
            entityProcess.RemoveHandler<SimTickStartEvent>( SimTickStartEventHandler );
            entityProcess.RemoveHandler<EntityLifetimeStageEvent<Sim>>( EntityLifetimeStageEventHandler );
            entityProcess.RemoveHandler<TriggerStartingActionsEvent>( TriggerStartingActionsEventHandler );
            entityProcess.RemoveHandler<ActionThreadTerminatedEvent>( ActionThreadTerminatedEventHandler );

            mReservedThreads.Clear();
            mExecutedThisFrame.Clear();
            ActionCollectionComponent.ShutdownPooledComponentID();
            mActionDependencyContainer = null;
            mEntityProcess = null;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void EnqueueActionEventHandler( EnqueueActionEvent ev )
        {
            // An event without an action, or for an owner that is gone, queues nothing.
            if ( ev.Action == null || !ev.ExecutingEntity.IsValid )
            {
                return;
            }

            // The thread runs for the executing entity's action collection; the trigger context
            // and the termination delegate come with the event.
            var thread = ReserveActionThread( ev.Action, ev.ExecutingEntity, ev.ExecutingCommander, ev.Principal, ev.Accessory, ev.EfficiencyScalar, ev.ExternalStateContainer, ev.OnActionThreadTerminated, ev.ActionTriggerContext, ev.ReportFailedValidation );

            if ( thread == null )
            {
                // If we couldn't reserve an action thread, trigger a consistency exception
                // so the sim crashes. This will signal that we need a way to handle this
                // situation more gracefully.
                //
                throw new ConsistencyException( "Sim action engine has exhausted thread capacity." );
            }

            QueueActionForExecution( thread, ev.ActionCompletionEventType, ev.ExecuteImmediately );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void TerminateActionThreadEventHandler( TerminateActionThreadEvent ev )
        {
            // Termination of an unreserved thread would act on a pooled object that may already
            // belong to another owner, so a handle that names no reserved thread does nothing.
            if ( !mReservedThreads.TryGetValue( ev.ThreadHandle, out var thread ) || !mActionThreadPool.IsReserved( thread ) )
            {
                return;
            }

            // The thread is not torn down while it may still be running this frame: it is marked
            // failed, so its action collection terminates it on its next pass.
            if ( !thread.IsComplete )
            {
                thread.SetResult( ActionResult.Failure );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void SimTickStartEventHandler( SimTickStartEvent ev )
        {
            mCurrentSimFrame = ev.Frame;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void EntityLifetimeStageEventHandler( EntityLifetimeStageEvent<Sim> ev )
        {
            // If this entity has an ActivationGroupOwnershipComponent, dissociate it now so the activation radius
            // is recomputed on the next frame. This ensures that the spatial query service is current with respect
            // to entity deletion.
            //
            ActivationGroupHelper.OnDeleted( mEntityProcess, ev );

            if ( ev.NewStage == EntityLifetimeStage.Shutdown )
            {
                // If this entity was executing any actions, terminate them now.
                //
                if ( ev.UpdatedEntity.TryGetComponent( out ActionCollectionComponent actionCollectionComponent ) )
                {
                    foreach ( var child in actionCollectionComponent.Children.ToArray() )
                    {
                        // A thread that is not done yet fails; nothing new runs for a dying
                        // entity, and its collection completes once the last thread is gone.
                        if ( !child.IsComplete )
                        {
                            child.SetResult( ActionResult.Failure );
                        }
                        FinishThread( ev.UpdatedEntity, actionCollectionComponent, child );
                    }
                }
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void TriggerStartingActionsEventHandler( TriggerStartingActionsEvent ev )
        {
            // A null owner, a null list or an empty list returns before a trigger context is
            // reserved, so nothing leaks from the pool.
            if ( !ev.Entity.IsValid
              || ev.ActionCollectionAttributes == null
              || ev.ActionCollectionAttributes.StartingActions == null
              || ev.ActionCollectionAttributes.StartingActions.Length == 0 )
            {
                return;
            }

            // The starting actions run for the entity on behalf of its commander.
            var commander = CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity( ev.Entity );

            foreach ( var item in ev.ActionCollectionAttributes.StartingActions )
            {
                Assert.True( item != null && item.Target != null );

                // Each starting action's thread has a context of its own, handed back when the
                // thread terminates (ActionThreadTerminatedEventHandler).
                var triggerContext = ActionTriggerer.Reserve( new StartingActionsActionTriggerParameters( ev.Entity ) );

                var thread = ReserveActionThread( item.Target.Action, ev.Entity, commander, ev.Entity, Target<Sim>.None, Real.One, null, null, triggerContext, true );

                if ( thread == null )
                {
                    // The context goes back to the pool before throwing.
                    ActionTriggerer.Release( triggerContext );

                    // If we couldn't reserve an action thread, trigger a consistency exception
                    // so the sim crashes. This will signal that we need a way to handle this
                    // situation more gracefully.
                    //
                    throw new ConsistencyException( "Sim action engine has exhausted thread capacity." );
                }

                QueueActionForExecution( thread, ev.ActionCollectionAttributes.CompletionEventType, true );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void ActionThreadTerminatedEventHandler( ActionThreadTerminatedEvent ev )
        {
            // Only threads started for starting actions carry their context; its pool slot is
            // handed back once the thread is over.
            if ( ev.Thread != null && ev.Thread.ActionTriggerContext is StartingActionsActionTriggerContext context && mActionTriggerContextPool.IsReserved( context ) )
            {
                ActionTriggerer.Release( context );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void QueueActionForExecution( ActionThread thread, ActionCollectionCompletionEventType actionCompletionEventType, bool executeImmediately )
        {
            // The thread joins its owner's action collection, which keeps the most drastic
            // completion asked for (kill over despawn over removing the component over none).
            var owner = thread.ActionCollectionOwner;
            var actionCollectionComponent = ActionCollectionComponent.Get( owner );
            actionCollectionComponent.Children.Add( thread );
            if ( actionCompletionEventType > actionCollectionComponent.CompletionEventType )
            {
                actionCollectionComponent.CompletionEventType = actionCompletionEventType;
            }

            if ( executeImmediately )
            {
                // Run now with this frame's tick time; a thread that is done at once is
                // terminated at once.
                ExecuteThread( thread );
                if ( thread.IsComplete )
                {
                    FinishThread( owner, actionCollectionComponent, thread );
                }
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void ProcessActions( Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord )
        {
            var actionCollectionComponent = ActionCollectionComponent.Get( entity );

            // The children are snapshotted, so threads queued while the collection runs (an
            // action queueing another on its own owner) wait for the next frame.
            var parentInfoArray = actionCollectionComponent.Children.ToArray();

            foreach ( var thread in parentInfoArray )
            {
                // A thread run when it was queued this frame has used the frame's tick time; a
                // done one only waits to be terminated.
                if ( !thread.IsComplete && !mExecutedThisFrame.Contains( thread ) )
                {
                    ExecuteThread( thread );
                }

                // Each thread removes and releases itself when it finishes. The last one to
                // finish triggers completion.
                if ( thread.IsComplete )
                {
                    FinishThread( entity, actionCollectionComponent, thread );
                }
            }

            if ( consistencyRecord != null )
            {
                consistencyRecord.AddElement( sActionContextLabel, actionCollectionComponent.Children.Count );
            }
        }

        /// <summary>
        /// Runs the thread's root action with the frame's tick time. Before its first run the
        /// action's principal requirement is checked: while it fails the thread takes the state
        /// the provider asks for (Success skips the action quietly, Failure stops it, Executing
        /// tries again on the next frame).
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        private void ExecuteThread( ActionThread thread )
        {
            mExecutedThisFrame.Add( thread );
            thread.SetRemainingTickTime( mTickLength );

            var actionProvider = thread.RootAction.ActionProvider;
            if ( thread.LastResult == ActionResult.Ready && actionProvider != null && actionProvider.PrincipalRequirement != null && actionProvider.PrincipalRequirement.Target != null )
            {
                var requirementContext = new RequirementContext<Sim>( thread.Principal, thread.ExecutingCommander );
                if ( !RequirementHelper<Sim>.CheckRequirements( mRequirementValidator, requirementContext, actionProvider.PrincipalRequirement.Target ) )
                {
                    if ( actionProvider.ActionStateOnFailedValidation != ActionResult.Executing )
                    {
                        thread.SetResult( actionProvider.ActionStateOnFailedValidation == ActionResult.Success ? ActionResult.Success : ActionResult.Failure );
                    }
                    return;
                }
            }

            thread.Execute( mActionDependencyContainer );
        }

        /// <summary>
        /// Terminates a done thread: it leaves its action collection, is told it is over, its end
        /// is announced and it goes back to the pool; a collection left without threads
        /// completes.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        private void FinishThread( Entity<Sim> entity, ActionCollectionComponent actionCollectionComponent, ActionThread thread )
        {
            if ( !actionCollectionComponent.Children.Remove( thread ) )
            {
                return;
            }

            thread.Terminate();
            mEntityProcess.Post( ActionThreadTerminatedEvent.GetEvent( thread ) );
            ReleaseActionThread( thread );

            if ( actionCollectionComponent.Children.Count == 0 )
            {
                OnActionCollectionComplete( entity, actionCollectionComponent, mEntityProcess );
            }
        }

        /// <summary>
        /// The collection's source is handled as its completion event type asks: the component
        /// goes, the entity is despawned or killed, or (None) nothing happens.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        private static void OnActionCollectionComplete( Entity<Sim> actionCollectionOwner, ActionCollectionComponent actionCollection, EntityProcess<Sim, SimCreationPayload> entityProcess )
        {
            var completionEventType = actionCollection.CompletionEventType;
            actionCollection.CompletionEventType = ActionCollectionCompletionEventType.None;

            switch ( completionEventType )
            {
                case ActionCollectionCompletionEventType.RemoveComponent:
                    actionCollectionOwner.RemoveComponent<ActionCollectionComponent>();
                    break;
                case ActionCollectionCompletionEventType.DespawnEntity:
                    entityProcess.Post( TriggerEntityDespawnEvent.GetEvent( actionCollectionOwner ) );
                    break;
                case ActionCollectionCompletionEventType.KillEntity:
                    entityProcess.Post( TriggerEntityKillRequestEvent.GetEvent( actionCollectionOwner, Entity<Sim>.None, Entity<Sim>.None ) );
                    break;
            }

            // Intentional fallthrough for None: the collection stays, empty, for the actions
            // queued on it later.
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private ActionThread ReserveActionThread( ActionBase rootAction, 
                                                  Entity<Sim> actionCollectionOwner, 
                                                  Entity<Sim> executingCommander, 
                                                  Entity<Sim> principal, 
                                                  Target<Sim> accessory, 
                                                  Real efficiencyScalar, 
                                                  ActionStateContainer externalStateContainer, 
                                                  ActionThreadDelegate onTerminated, 
                                                  IActionTriggerContext actionTriggerContext, 
                                                  bool reportFailedValidation )
        {
            var pooledThread = mActionThreadPool.Reserve();

            // Not sure if we reached the pool size limit, if this code is reached a null is
            // handed back to the caller.
            //
            if ( pooledThread == null )
            {
                return null;
            }

            pooledThread.Initialize( rootAction, actionCollectionOwner, executingCommander, principal, accessory, efficiencyScalar, externalStateContainer, onTerminated, actionTriggerContext, reportFailedValidation );
            mReservedThreads[ pooledThread.Handle ] = pooledThread;

            return pooledThread;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void ReleaseActionThread( ActionThread thread )
        {   
            mReservedThreads.Remove( thread.Handle );
            mExecutedThisFrame.Remove( thread );
            mActionThreadPool.Release( thread );
        }

        private IActionTriggerer<StartingActionsActionTriggerContext, StartingActionsActionTriggerParameters> ActionTriggerer
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get
            {
                return this;
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        StartingActionsActionTriggerContext IActionTriggerer<StartingActionsActionTriggerContext, StartingActionsActionTriggerParameters>.Reserve( StartingActionsActionTriggerParameters parameters )
        {
            var triggerContext = mActionTriggerContextPool.Reserve();

            // The context starts facing the entity's way (see StartingActionsActionTriggerContext).
            triggerContext.Orientation = Orientation2.LocalForward;

            return triggerContext;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        void IActionTriggerer<StartingActionsActionTriggerContext, StartingActionsActionTriggerParameters>.Release( StartingActionsActionTriggerContext actionTriggerContext )
        {
            mActionTriggerContextPool.Release( actionTriggerContext );
        }
    }
}
