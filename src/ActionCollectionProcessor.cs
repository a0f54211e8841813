using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Events.Consumers;
using Carbon.Core.Events.PubSub;
using Carbon.Core.Map;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Core.Pooling;
using Carbon.Core.RAM;
using Carbon.Core.Services;
using Carbon.Core.SharedMemory;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Runs each entity's action collection once per sim frame, and also serves queued actions and
    /// starting actions. Action threads and trigger contexts come from fixed pools, and running out
    /// of threads raises a consistency exception rather than dropping work.
    /// </summary>
    public class ActionCollectionProcessor : SimProcessorBase,
        IActionTriggerer<StartingActionsActionTriggerContext, StartingActionsActionTriggerParameters>,
        IUse<GameAttributes>,
        IUse<RTSGameMap>,
        IUse<DebugDraw>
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

        private static readonly Name sActionContextLabel = new Name( "ActionContext" );

        private ActionDependencies mActionDependencyContainer;

        private readonly Real mTickLength;
        private readonly Carbon.Core.Numerics.Q64.Random mRandomGenerator;

        private readonly SimRequirementValidator mRequirementValidator;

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

        private SimFrameNumber mCurrentSimFrame;

        private readonly Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessActionsDelegate;

        private GameAttributes mGameAttributes;
        private RTSGameMap mRTSGameMap;
        private DebugDraw mDebugDraw;

        [MethodImpl( MethodImplOptions.NoInlining )]
        protected override void DoProcess( EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord )
        {
            // Processing after shutdown would touch pools and services that OnShutdown has already
            // unbound.
            Assert.False( entityProcess.IsShutdown );

            var entityManager = entityProcess.EntityManager;

            var sim = entityManager.Container;

            var simClock = sim.GetService<SimClock>();
            
            // The frame is taken from the clock here as well as from SimTickStartEvent, so the
            // requirement validator never sees a stale frame.
            mCurrentSimFrame = simClock.CurrentSimFrame;

            entityManager.ApplyToEntities( ActionCollectionComponent.TypeId, Implementation.Entities.Never, mProcessActionsDelegate, consistencyRecord );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public override void OnInitialize( EntityProcess<Sim, SimCreationPayload> entityProcess )
        {
            // Declares an ordering dependency on ActionProcessor in the processing pipeline.
            entityProcess.AddDependency<ActionProcessor>();

            Assert.AreNotEqual( entityProcess.EntityWorldState, EntityWorldState.Simulation );

            var eventScheduler = entityProcess.EventScheduler;

            eventScheduler.Subscribe<EnqueueActionEvent>( EnqueueActionEventHandler );
            eventScheduler.Subscribe<TerminateActionThreadEvent>( TerminateActionThreadEventHandler );
            eventScheduler.Subscribe<SimTickStartEvent>( SimTickStartEventHandler );
            eventScheduler.Subscribe<EntityLifetimeStageEvent<Sim>>( EntityLifetimeStageEventHandler );
            eventScheduler.Subscribe<TriggerStartingActionsEvent>( TriggerStartingActionsEventHandler );
            eventScheduler.Subscribe<ActionThreadTerminatedEvent>( ActionThreadTerminatedEventHandler );
            
            var sim = entityProcess.EntityManager.Container;

            var simClock = sim.GetService<SimClock>();

            mCurrentSimFrame = simClock.CurrentSimFrame;

            // The Unbind/Bind order matters here: mRTSGameMap must be bound before the
            // ConditionalUse below reads it.
            IUse<GameAttributes>.Use( entityProcess, true );
            IUse<RTSGameMap>.Use( entityProcess, true );
            IUse.ConditionalUse( mRTSGameMap != null, entityProcess, this );
            IUse.ConditionalUse( entityProcess.EntityWorldState == EntityWorldState.Simulation, entityProcess, this );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public override void OnShutdown( EntityProcess<Sim, SimCreationPayload> entityProcess )
        {
            var eventScheduler = entityProcess.EventScheduler;

            eventScheduler.Unsubscribe<EnqueueActionEvent>( EnqueueActionEventHandler );
            eventScheduler.Unsubscribe<TerminateActionThreadEvent>( TerminateActionThreadEventHandler );
            eventScheduler.Unsubscribe<SimTickStartEvent>( SimTickStartEventHandler );
            eventScheduler.Unsubscribe<EntityLifetimeStageEvent<Sim>>( EntityLifetimeStageEventHandler );
            eventScheduler.Unsubscribe<TriggerStartingActionsEvent>( TriggerStartingActionsEventHandler );
            eventScheduler.Unsubscribe<ActionThreadTerminatedEvent>( ActionThreadTerminatedEventHandler );

            // These calls mirror OnInitialize so that each Use(true) is paired with a Use(false).
            IUse<GameAttributes>.Use( entityProcess, false );
            IUse<RTSGameMap>.Use( entityProcess, false );
            IUse.ConditionalUse( mRTSGameMap != null, entityProcess, this );
            IUse.ConditionalUse( entityProcess.EntityWorldState == EntityWorldState.Simulation, entityProcess, this );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void EnqueueActionEventHandler( EnqueueActionEvent ev )
        {
            Assert.NotNull( ev.ActionData );

            // The final true asks for failed validation to be reported. No trigger context is
            // passed, so completion is signalled only through DoneCallback.
            var thread = ReserveActionThread( ev.ActionData.Action, ev.ActionData.Dependencies, ev.ActionData.ActionCollectionOwner, ev.ActionData.ExecutingCommander, ev.ActionData.Principal, ev.ActionData.Accessory, ev.ActionData.ActionStateContainer, ev.ActionData.DoneCallback, null, true );

            if ( thread == null )
            {
                // If we couldn't reserve an action thread, trigger a consistency exception
                // so the sim crashes. This will signal that we need a way to handle this
                // situation more gracefully.
                //
                throw new ConsistencyException( new Message { Primary = "Sim action engine has exhausted thread capacity." }, this );
            }

            QueueActionForExecution( thread, ev.ActionCompletionEventType, true );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void TerminateActionThreadEventHandler( TerminateActionThreadEvent ev )
        {
            // Termination of an unreserved thread would act on a pooled object that may already
            // belong to another owner.
            Assert.True( mActionThreadPool.IsReserved( ev.ActionThread ) );

            // Termination is deferred by two hops, first to the process invoke queue and then to
            // the next sim frame, so the thread is not torn down while it may still be running
            // this frame. The reservation is checked again at that point because the thread could
            // have been released in between.
            mEntityProcess.RequestInvoke( self =>
            {
                self.InvokeOnNextSimFrame( fwd => { Assert.True( mActionThreadPool.IsReserved( ev.ActionThread ) ); ev.ActionThread.Terminate(); } );
            } );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void SimTickStartEventHandler( SimTickStartEvent ev )
        {
            mCurrentSimFrame = ev.CurrentSimFrame;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void EntityLifetimeStageEventHandler( EntityLifetimeStageEvent<Sim> ev )
        {
            // If this entity has an ActivationGroupOwnershipComponent, dissociate it now so the activation radius
            // is recomputed on the next frame. This ensures that the spatial query service is current with respect
            // to entity deletion. This effectively makes ActionProcessor depend on and follow SpatialQueryProcessor.
            //
            ActivationGroupHelper.OnDeleted( mEntityProcess, ev );

            if ( ev.Stage == EntityLifetimeStage.Deleting )
            {
                // If this entity was executing any actions, terminate them now.
                //
                ev.Entity.Components.ApplyTo<ActionCollectionComponent>( ( entity, actionCollectionComponent ) =>
                {
                    foreach ( var child in actionCollectionComponent.Children )
                    {
                        // With executeImmediately false, a thread whose root state is Complete is
                        // terminated and any other thread is only resumed. Nothing new runs for a
                        // dying entity.
                        QueueActionForExecution( child, ActionCollectionCompletionEventType.Silent, false );
                    }
                } );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void TriggerStartingActionsEventHandler( TriggerStartingActionsEvent ev )
        {
            // A null owner, a null list or an empty list returns before a trigger context is
            // reserved, so nothing leaks from the pool.
            if ( ev.ActionOwner == null
              || ev.StartingActions == null
              || ev.StartingActions.Length == 0 )
            {
                return;
            }

            // One context is shared by all starting actions, and each thread reports to its
            // CommonStartingActionCompleted.
            var triggerContext = ActionTriggerer.Reserve( new StartingActionsActionTriggerParameters { ActionEntity = ev.ActionOwner, Commander = ev.Commander, StartingActions = ev.StartingActions } );

            foreach ( var item in ev.StartingActions )
            {
                Assert.NotNull( item );

                var thread = ReserveActionThread( item.Action, item.Dependencies, ev.ActionOwner, ev.Commander, ev.Principal, ev.Accessory, ev.ActionStateContainer, triggerContext.CommonStartingActionCompleted, triggerContext, true );

                if ( thread == null )
                {
                    // The context is invalidated before throwing so that its OnInvalidated handler
                    // returns it to the pool.
                    triggerContext.Invalidate();

                    // If we couldn't reserve an action thread, trigger a consistency exception
                    // so the sim crashes. This will signal that we need a way to handle this
                    // situation more gracefully.
                    //
                    throw new ConsistencyException( new Message { Primary = "Sim action engine has exhausted thread capacity." }, this );
                }

                QueueActionForExecution( thread, ActionCollectionCompletionEventType.Silent, true );
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void ActionThreadTerminatedEventHandler( ActionThreadTerminatedEvent ev )
        {
            ReleaseActionThread( ev.ActionThread );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void QueueActionForExecution( ActionThread thread, ActionCollectionCompletionEventType actionCompletionEventType, bool executeImmediately )
        {
            // None is passed by ProcessActions, which would trip this assert in debug builds.
            Assert.AreNotEqual( actionCompletionEventType, ActionCollectionCompletionEventType.None );

            mEntityProcess.RequestInvoke( self =>
            {
                var rootActionState = thread.RootActionState;
                // A completed root is terminated rather than re-run. Termination later raises
                // ActionThreadTerminatedEvent, which releases the thread.
                if ( rootActionState != null && rootActionState.Status == ActionStatus.Complete )
                {
                    thread.Terminate();
                    return;
                }

                // The resumed event is sent only for threads that were not finished, so Done
                // threads are never announced again.
                if ( thread.LastResult != ThreadResult.Done )
                {
                    ActionThreadResumedEvent.GetEvent( thread ).TrySend();
                }
                
                if ( executeImmediately )
                {
                    thread.Execute();
                }
            } );
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void ProcessActions( Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord )
        {
            var actionCollectionComponent = ActionCollectionComponent.Get( entity );

            // Failure is ignored here; mapCoords keeps its default value and is still compared
            // below.
            mRTSGameMap.TryGetMapCoords( entity, out var mapCoords );

            // The environment is reserved again only when it is missing or when the map
            // coordinates or the attribute lookup have changed. Otherwise the existing one is
            // reused across frames.
            if ( actionCollectionComponent.Environment == null
              || mapCoords != actionCollectionComponent.Environment.MapCoordinates
              || mGameAttributes != actionCollectionComponent.Environment.GameAttributeLookup )
            {
                actionCollectionComponent.Environment = Sim.ActionEnvironment.Reserve( mapCoords, mGameAttributes );
            }

            var actionCollection = actionCollectionComponent.ActionCollection;

            mRequirementValidator.Initialize( mCurrentSimFrame, entity );

            // An invalid commander falls back to the owning entity itself.
            var executingCommander = actionCollectionComponent.CommanderEntity != Entity<Sim>.Invalid
                                   ? actionCollectionComponent.CommanderEntity
                                   : entity;

            Entity<Sim> principal = Entity<Sim>.Invalid;
            if ( actionCollectionComponent.PrincipalTarget.HasValue )
            {
                // principal is set only when the target is valid and otherwise stays Invalid.
                actionCollectionComponent.PrincipalTarget.Value.OperateIfValid( null, ( processContext, entityValue ) => { principal = entityValue; } );
            }

            Target<Sim> accessory = Target<Sim>.Empty;
            if ( actionCollectionComponent.AccessoryTarget.HasValue )
            {
                accessory = actionCollectionComponent.AccessoryTarget.Value;
            }

            // The old children are snapshotted before clearing, so threads from the previous frame
            // can still be matched to actions by root action.
            var parentInfoArray = actionCollectionComponent.Children.ToArray();
            actionCollectionComponent.Children.Clear();

            actionCollectionComponent.ActionStateContainer.Clear();
            // The snapshot keeps iteration stable even if the collection changes during the loop.
            var actionDataArray = actionCollection.Actions.ToArray();

            var decidedActionData = false;
            foreach ( var actionData in actionDataArray )
            {
                if ( actionData.Action == null )
                {
                    continue;
                }

                var actionStateContainer = actionData.ActionStateContainer;
                actionStateContainer.Clear();

                var dependencies = actionData.Dependencies;

                // Only an outright Fail skips the action. Other qualities, such as partial
                // results, still let it run.
                if ( dependencies.TryValidate( mRequirementValidator, executingCommander, null, Target<Sim>.Empty ).Quality == SimRequirementValidator.ResultQuality.Fail )
                {
                    if ( actionData.ActionImportance == ActionCollectionImportance.ExpectedToSucceed )
                    {
                        actionCollection.Result.Quality = ActionResult.Failure;
                    }
                    continue;
                }

                if ( actionData.PrincipalRequirement != null )
                {
                    if ( actionData.PrincipalRetargeting != null )
                    {
                        // Retargeting overwrites principal, and that value carries over to the
                        // actions that follow in this loop.
                        var valid = actionData.PrincipalRetargeting.OperateIfValid( null, ( processContext, targetEntity ) =>
                        {
                            principal = targetEntity;
                        }, entity );

                        if ( !valid )
                        {
                            continue;
                        }
                    }

                    if ( actionData.PrincipalRequirement.Validate( mRequirementValidator, principal, null, Target<Sim>.Empty ).Quality != ActionResult.Success )
                    {
                        if ( actionData.ActionImportance == ActionCollectionImportance.ExpectedToSucceed )
                        {
                            actionCollection.Result.Quality = ActionResult.Failure;
                        }
                        continue;
                    }
                }

                // Only the first action that passes validation decides the collection result and
                // how the previous threads are kept or retired. Later actions are only appended.
                if ( !decidedActionData )
                {
                    var parentInfo = Array.Find( parentInfoArray, ( parent ) => parent.ActionThread.RootActionState.Action == actionData.Action );

                    actionCollection.Result.Quality = ActionResult.Success;
                    actionCollection.Results.Clear();

                    decidedActionData = true;

                    // Action State Preservation
                    //
                    if ( parentInfo != null )
                    {
                        // An in-progress thread is kept, together with every previous child, and
                        // the other children are retired. Missing commander, principal or
                        // accessory values are filled from it.
                        if ( parentInfo.ActionThread.RootActionState.Status == ActionStatus.InProgress )
                        {
                            // Action has an active thread in progress, so keep it running.
                            //
                            actionCollectionComponent.Children = new Collection<ActionThread>( parentInfoArray );

                            if ( !executingCommander.HasValue )
                            {
                                executingCommander = parentInfo.ExecutingCommander;
                            }

                            if ( !principal.HasValue )
                            {
                                principal = parentInfo.Principal;
                            }

                            if ( accessory.Equals( Target<Sim>.Empty ) )
                            {
                                accessory = parentInfo.Accessory;
                            }

                            foreach ( var child in parentInfoArray )
                            {
                                if ( child != parentInfo )
                                {
                                    QueueActionForExecution( child, ActionCollectionCompletionEventType.Silent, false );
                                }
                            }
                        }
                        else
                        {
                            // We previously tried, and have the previous result.
                            QueueActionForExecution( parentInfo.ActionThread, ActionCollectionCompletionEventType.Silent, false );
                        }
                    }
                    else
                    {
                        // Action has no parent thread or state, so start a new one if the validation succeeds.
                        // This will replace the old state with a new state new thread.
                        //
                        foreach ( var child in parentInfoArray )
                        {
                            QueueActionForExecution( child, ActionCollectionCompletionEventType.Silent, false );
                        }
                    }
                }

                // A new thread is reserved for every passing action even when an older one was
                // kept, so Children can hold both. A null thread from an exhausted pool is only
                // asserted against here, not handled.
                var thread = ReserveActionThread( actionData.Action, actionData.Dependencies, entity, executingCommander, principal, accessory, actionStateContainer, null, null, true );
                Assert.NotNull( thread );

                QueueActionForExecution( thread, ActionCollectionCompletionEventType.None, false );

                if ( actionData.ActionImportance == ActionCollectionImportance.ExpectedToSucceed )
                {
                    actionCollection.Results.Add( thread.RootActionState.ActionResult );
                }
                
                actionCollectionComponent.Children.Add( thread );
            }

            // When no action passed, the collection fails and its common information is dropped.
            if ( !decidedActionData )
            {
                actionCollection.Result.Quality = ActionResult.Failure;
                actionCollection.CommonInformation = null;
            }

            // With no children no callbacks will fire, so completion has to be reported right
            // away.
            if ( actionCollectionComponent.Children.Count == 0 )
            {
                // Might be in a bad state; send final events for all actions now while we know it's safe to do so.
                //
                OnActionCollectionComplete( entity, actionCollection, mEntityProcess );
            }
            else
            {
                foreach ( var thread in actionCollectionComponent.Children )
                {
                    // Each thread removes and releases itself when it finishes. The last one to
                    // finish triggers completion.
                    thread.CompletionCallback = actualResult => 
                    {
                        actionCollectionComponent.Children.Remove( thread );
                        ReleaseActionThread( thread );

                        if ( actionCollectionComponent.Children.Count == 0 )
                        {
                            OnActionCollectionComplete( entity, actionCollection, mEntityProcess );
                        }
                    };
                }
            }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private static void OnActionCollectionComplete( Entity<Sim> actionCollectionOwner, ActionCollection actionCollection, EntityProcess<Sim, SimCreationPayload> entityProcess )
        {
            // If execution resulted in a definitive quality, fake it and send the event
            // until the result results structure is populated the way we need it to be
            // for game logic.
            //
            if ( actionCollection.Result.Quality != ActionResult.Executing )
            {
                actionCollection.Results.Clear();
                actionCollection.Results.Add( actionCollection.Result );

                entityProcess.EventScheduler.Send( ActionCollectionCompleteEvent<Sim>.GetEvent( actionCollectionOwner, actionCollection ) );
            }

            // Intentional fallthrough. Task tickets that were generated via prop action
            // triggers will always have a failure result, so they'll be completed by
            // the result handling here.
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private ActionThread ReserveActionThread( ActionBase rootAction, 
                                                  ActionDependencies dependencies, 
                                                  Entity<Sim> actionCollectionOwner, 
                                                  Entity<Sim> executingCommander, 
                                                  Entity<Sim> principal, 
                                                  Target<Sim> accessory, 
                                                  ActionStateContainer externalStateContainer, 
                                                  ActionThreadDelegate onTerminated, 
                                                  IActionTriggerContext actionTriggerContext, 
                                                  bool reportFailedValidation )
        {
            var pooledThread = mActionThreadPool.Reserve();

            // Not sure if we reached the pool size limit, if this code is reached try to recover by releasing all disconnected terminated threads first
            //
            if ( pooledThread == null )
            {
                // The cleanup reclaims terminated threads that no longer have an owner, and the
                // reserve is tried once more. A second null goes back to the caller.
                ActionThreadCleanupHelper.TrySafeCleanup( mActionThreadPool, true );

                // Attempting to reserve again
                //
                pooledThread = mActionThreadPool.Reserve();

                if ( pooledThread == null )
                {
                    return null;
                }
            }

            // Validation of dependencies which stand further down the action tree, and actions normally get
            // validated at the end before the action executes. This would incorrectly cause Actions like
            // HasItem or Equip to fail on the root if an item used by a deeper level in the action tree.
            //
            dependencies.Validate( mRequirementValidator, executingCommander, null, Target<Sim>.Empty );

            // The setup lambda captures mEntityProcess, so each entity created by the action is
            // set up against the current sim.
            pooledThread.Value.Initialize( rootAction, actionCollectionOwner, executingCommander, principal, accessory, externalStateContainer, onTerminated, entity => { ActionEntitySetupHelper.Setup( entity, mEntityProcess.EntityManager.Container ); }, actionTriggerContext, reportFailedValidation );

            return pooledThread.Value;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        private void ReleaseActionThread( ActionThread thread )
        {   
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

            triggerContext.Value.Initialize( parameters );

            // The context returns itself to the pool when it is invalidated, so callers do not
            // release it explicitly after invalidation.
            triggerContext.Value.OnInvalidated += t => { Assert.True( mActionTriggerContextPool.IsReserved( triggerContext.Value ) ); mActionTriggerContextPool.Release( triggerContext.Value ); };

            return triggerContext.Value;
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        void IActionTriggerer<StartingActionsActionTriggerContext, StartingActionsActionTriggerParameters>.Release( StartingActionsActionTriggerContext actionTriggerContext )
        {
            mActionTriggerContextPool.Release( actionTriggerContext );
        }
    }
}
