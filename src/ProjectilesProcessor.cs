using Q64 = Carbon.Core.Numerics.Q64;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Grid;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;
using HeightCircle = Carbon.Simulation.HeightCircle<Carbon.Simulation.Sim>;
using HeightRectangle = Carbon.Simulation.HeightRectangle<Carbon.Simulation.Sim>;

namespace Carbon.Simulation
{
    [SystemBinding("/root/sim/processors")]
    public sealed partial class ProjectilesProcessor : SimProcessorBase, IActionTriggerer<ProjectileActionTriggerContext, ProjectileActionTriggerParameters>, IUse<IFrameController>
    {
        /// <summary>
        /// Label under which Define stores the projectile's current state, paired with sTargetLabel
        /// for its target.
        /// </summary>
        private static readonly Name sCurrentStateLabel = Name.Reserve("CurrentState");

        private static readonly Name sTargetLabel = Name.Reserve("Target");

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        private readonly Q64.Real mDeltaTime;

        private readonly GridRect mGridRect;

        private readonly HeightGridLayer mHeightGridLayer;

        /// <summary>
        /// Initial pool capacity for trigger contexts; 40 * 60 = 2400 contexts before the pool has
        /// to grow by kActionTriggerContextPoolGrowth.
        /// </summary>
        private const int kActionTriggerContextPoolSize = 40 * 60;

        private const int kActionTriggerContextPoolGrowth = 10;

        private readonly StackPool<ProjectileActionTriggerContext> mActionTriggerContextPool;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessProjectilesDelegate;

        private IFrameController mFrameController;

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IFrameController>.Bind(IFrameController service)
        {
            mFrameController = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUse<IFrameController>.Unbind(IFrameController service)
        {
            mFrameController = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The process is cached first because every handler and job below reads it through
            // mEntityProcess, not through a parameter.
            mEntityProcess = entityProcess;

            // Needs the frame controller to be bound already; Bind is what sets mFrameController.
            mFrameController.Bind(this);

            mEntityProcess.Entity.RegisterEvents<ProjectileComponentAttachedEvent>(ProjectileComponentAttachedEventHandler);
            mEntityProcess.Entity.RegisterEvents<ProjectileCreatedEvent<Sim>>(ProjectileCreatedEventHandler);
            mEntityProcess.Entity.RegisterEvents<ProjectileCollidedEvent<Sim>>(ProjectileCollidedEventHandler);
            mEntityProcess.Entity.RegisterEvents<ProjectileArrivedEvent<Sim>>(ProjectileArrivedEventHandler);
            mEntityProcess.Entity.RegisterEvents<DetonateProjectileEvent<Sim>>(DetonateProjectileEventHandler);
            mEntityProcess.Entity.RegisterEvents<TargetCandidatesChangedEvent>(TargetCandidatesChangedEventHandler);
            mEntityProcess.Entity.RegisterEvents<EntitiesKilledEvent>(EntitiesKilledEventHandler);
            mEntityProcess.Entity.RegisterEvents<ActionThreadTerminatedEvent>(ActionThreadTerminatedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Deregistration mirrors OnInitialize handler by handler, so a handler added there
            // must also be removed here.
            mEntityProcess.Entity.DeregisterEvents<ProjectileComponentAttachedEvent>(ProjectileComponentAttachedEventHandler);
            mEntityProcess.Entity.DeregisterEvents<ProjectileCreatedEvent<Sim>>(ProjectileCreatedEventHandler);
            mEntityProcess.Entity.DeregisterEvents<ProjectileCollidedEvent<Sim>>(ProjectileCollidedEventHandler);
            mEntityProcess.Entity.DeregisterEvents<ProjectileArrivedEvent<Sim>>(ProjectileArrivedEventHandler);
            mEntityProcess.Entity.DeregisterEvents<DetonateProjectileEvent<Sim>>(DetonateProjectileEventHandler);
            mEntityProcess.Entity.DeregisterEvents<TargetCandidatesChangedEvent>(TargetCandidatesChangedEventHandler);
            mEntityProcess.Entity.DeregisterEvents<EntitiesKilledEvent>(EntitiesKilledEventHandler);
            mEntityProcess.Entity.DeregisterEvents<ActionThreadTerminatedEvent>(ActionThreadTerminatedEventHandler);

            // The frame controller is unbound before the component collection is cleared, so no
            // further DoProcess can enqueue a job over a half-cleared collection.
            mFrameController.Unbind(this);

            mProcessComponentCollection.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Projectile ticking runs as a queued job over every collected ProjectileComponent,
            // not inline on the calling thread.
            mEntityProcess.EnqueueJob(mProcessProjectilesDelegate, mProcessComponentCollection);
        }

        /// <summary>
        /// Advances one projectile's state by a tick and moves it into the next state when the tick
        /// asks for one. A null CurrentState means the projectile is finished or idle and is
        /// skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessProjectiles(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            var projectile = entity.GetComponent<ProjectileComponent>();
            var currentState = projectile.CurrentState;
            if (currentState == null)
            {
                return;
            }

            var payloadManager = entity.Simulation.ACTPayloadManager;
            // The payload comes from a pool and is released at the end of the method, so no
            // reference to it may outlive this call.
            var payload = payloadManager.Reserve<ProjectileStatePayload>();
            payload.DeltaTime = mDeltaTime;
            payload.GridRect = mGridRect;
            payload.HeightGridLayer = mHeightGridLayer;
            payload.EntityProcess = mEntityProcess;

            var nextState = currentState.Tick(entity, payload, out var current);

            // A default SubjectID means "stay in the current state"; any other value names the
            // state to enter.
            if (nextState != default(SubjectID<Sim, ACTState>))
            {
                var nextStatePrototype = nextState.Lookup<ProjectileStateBase>(mEntityProcess.Transaction);

                TransitionStates(entity, projectile, currentState, nextStatePrototype, payload);
            }

            // it is possible for ACTs to trigger events that cause the owning entity to be killed. If this happens, we should not try and update any internal state.
            if (entity.Active)
            {
                //If the current state has a terminal status after updating, this implies the State is finished.
                if (current?.ACT.Status == ACTStatus.Success)
                {
                    // Clearing the state stops later ticks; ProcessProjectiles returns early from
                    // now on for this projectile.
                    projectile.CurrentState = null;
                }
            }

            // Released on every path that gets past the null check, including after a transition,
            // which also uses this payload.
            payload.ReleasePoolObject();
        }

        /// <summary>
        /// Runs the exit action of the old state, swaps in single-target targeting, runs the enter
        /// action, defines the new state and then runs its fire action, in that order. A null
        /// toState only clears the current state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TransitionStates(Entity<Sim> entity, ProjectileComponent projectile, ProjectileStateBase fromState, ProjectileStateBase toState, ProjectileStatePayload payload)
        {
            // The exit action runs only when the payload carries a valid fire event, so a state
            // left without one triggers no exit action.
            if (fromState != null && payload.FireEventIDContext != ProjectileTriggerEventID.Invalid)
            {
                var fromStateOnExit = fromState.Exit;
                var exitAction = fromStateOnExit.ActionToTrigger;
                if (exitAction != default(SubjectID<Sim, ACTState>))
                {
                    var payloadManager = entity.Simulation.ACTPayloadManager;
                    // This pooled parameters object is reserved and released around the trigger
                    // but is not passed to it.
                    var actPayload = payloadManager.Reserve<ProjectileActionTriggerParameters>();

                    TriggerActionForProjectile(mEntityProcess, exitAction.Lookup<ActionBase>(mEntityProcess.Transaction), entity, projectile.Commander, payload.Target, ProjectileTriggerEventID.Invalid);

                    actPayload.ReleasePoolObject();
                }
            }

            if (toState != null)
            {
                var db = mEntityProcess.Transaction;
                var statePayload = payload.GetACTPayload<ProjectileStatePayload>();
                var targetingComponent = entity.GetComponent<TargetingComponent>();
                // Projectile states must use pooled single-target targeting; any other
                // configuration throws here rather than leaving the projectile without a target.
                if (toState.TargetingStateMachine.TargetingState.Lookup(db) is IPooledTargetingState ps)
                {
                    switch (ps.SpecificTargeting)
                    {
                        case SingleTargetTargetingStateAttributes ta:
                            var projectileStateTargetingState = SingleTargetTargetingState.Reserve();
                            projectileStateTargetingState.Setup(statePayload.Target, ta.TargetTrackingMode, ta.TargetLeadingMode, ta.Offset);
                            targetingComponent.SetTargetingState(projectileStateTargetingState);
                            break;

                        default:
                            throw new InvalidOperationException("Projectiles need to have a SingleTargetTargetingStateAttributes on the ProjectileState Prototypes as TargetingStateMachine");
                    }
                }
                else
                {
                    throw new InvalidOperationException("Projectiles need to have a SingleTargetTargetingState on the ProjectileState Prototypes as TargetingStateMachine");
                }
                // Targeting is reset after the new targeting state is set, so candidates come from
                // the new state's Enter.
                targetingComponent.ResetTargeting(entity, payload);


                var toStateOnEnter = toState.Enter;
                var actionToTrigger = toStateOnEnter.ActionToTrigger;
                if (actionToTrigger != default(SubjectID<Sim, ACTState>))
                {
                    var payloadManager = entity.Simulation.ACTPayloadManager;
                    var actPayload = payloadManager.Reserve<ProjectileActionTriggerParameters>();

                    TriggerActionForProjectile(mEntityProcess, actionToTrigger.Lookup<ActionBase>(mEntityProcess.Transaction), entity, projectile.Commander, payload.Target, ProjectileTriggerEventID.Invalid);

                    actPayload.ReleasePoolObject();
                }

                // The new state is defined before the fire action, so the fire action runs with
                // CurrentState already pointing at it.
                var actSubjectID = toState.Define(mEntityProcess.Transaction, sCurrentStateLabel, sTargetLabel, payload.Target);
                projectile.CurrentState = actSubjectID.Lookup<ProjectileStateBase>(mEntityProcess.Transaction);

                var fireActionToTrigger = toState.Fire.ActionToTrigger;
                if (fireActionToTrigger != default(SubjectID<Sim, ACTState>))
                {
                    var payloadManager = entity.Simulation.ACTPayloadManager;
                    var actPayload = payloadManager.Reserve<ProjectileActionTriggerParameters>();

                    // Only the fire action carries the projectile's CurrentFireEventID; the enter
                    // and exit actions pass Invalid.
                    TriggerActionForProjectile(mEntityProcess, fireActionToTrigger.Lookup<ActionBase>(mEntityProcess.Transaction), entity, projectile.Commander, payload.Target, projectile.CurrentFireEventID);

                    actPayload.ReleasePoolObject();
                }
            }
            else
            {
                projectile.CurrentState = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProjectileCreatedEventHandler(ProjectileCreatedEvent<Sim> ev)
        {
            OnProjectileCreated(ev.Entity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProjectileComponentAttachedEventHandler(ProjectileComponentAttachedEvent ev)
        {
            var projectileComponent = ev.Entity.GetComponent<ProjectileComponent>();
            // Only projectiles added here get ticked by DoProcess, and the collection is emptied
            // only on shutdown.
            mProcessComponentCollection.Add(projectileComponent);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProjectileCollidedEventHandler(ProjectileCollidedEvent<Sim> ev)
        {
            OnProjectileCollided(ev.Entity, ev.CollidedWith, ev.CollisionPosition, ev.CollisionType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProjectileArrivedEventHandler(ProjectileArrivedEvent<Sim> ev)
        {
            OnProjectileArrived(ev.Entity, ev.ArrivalPosition, ev.ArrivalTargetEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DetonateProjectileEventHandler(DetonateProjectileEvent<Sim> ev)
        {
            DetonateProjectile(ev.Entity, ev.DetonationPosition, ev.DetonationTargetEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TargetCandidatesChangedEventHandler(TargetCandidatesChangedEvent ev)
        {
            // Target-candidate changes from entities without a projectile component are ignored.
            if (!ev.Entity.TryGetComponent<ProjectileComponent>(out var projectileComponent) || projectileComponent == null)
            {
                return;
            }

            var actionToTrigger = projectileComponent.CurrentHitEffects?.TargetLockedAction.ActionToTrigger;
            if (actionToTrigger == default(SubjectID<Sim, ACTState>))
            {
                return;
            }

            // Nothing is triggered when there are no candidates or the first candidate is already
            // dead; only candidate 0 is ever used.
            if (!projectileComponent.TargetingComponent.TargetCandidates.Any() || mEntityProcess.Transaction.IsDead(mEntityProcess.Transaction.Inspect(projectileComponent.TargetingComponent.TargetCandidates[0].Entity)))
            {
                return;
            }

            TriggerActionForProjectile(mEntityProcess, actionToTrigger.Lookup<ActionBase>(mEntityProcess.Transaction), ev.Entity, projectileComponent.Commander, projectileComponent.TargetingComponent.TargetCandidates[0], ProjectileTriggerEventID.Invalid);
        }

        /// <summary>
        /// React when any entities within the simulation are killed. This is used for things like interrupting projectiles afflicted with a singular target when it dies.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntitiesKilledEventHandler(EntitiesKilledEvent ev)
        {
            // Killers are matched to killed entities by index; when Killers is shorter, the
            // event's source entry stands in as killer.
            var count = ev.Entities.Length;
            for (var entityIndex = 0; entityIndex < count; ++entityIndex)
            {
                var killedEntity = ev.Entities[entityIndex].ID.Lookup(mEntityProcess.Transaction);
                if (killedEntity == null || !killedEntity.TryGetComponent<ProjectileComponent>(out var killedProjectileComponent) || killedProjectileComponent == null)
                {
                    continue;
                }

                var db = mEntityProcess.Transaction;
                var killerID = ev.Killers.Length > entityIndex ? ev.Killers[entityIndex] : db.Inspect(ev.SourceEntryID);
                var killer = killerID.Lookup(db);

                var targetingStateMachineComponent = killedEntity.GetComponent<TargetingComponent>();
                // A projectile is re-ticked at once only when its single target is the very entity
                // that killed it.
                if (targetingStateMachineComponent.TargetingState is SingleTargetTargetingState singleTargetTargetingState && killer != null && singleTargetTargetingState.Target.Entity.Entity == killer)
                {
                    (mEntityProcess as Carbon.Simulation.Controllers.FrameController.Partition.ProcessComponents.EntityProcess).WaitUntilJobSystemIsIdle();
                    ProcessProjectiles(killedEntity, default);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ActionThreadTerminatedEventHandler(ActionThreadTerminatedEvent ev)
        {
            var act = ev.RegistryIndex;
            // Terminations of other action kinds are skipped; only this processor's own contexts
            // go back to its pool.
            if (!act.Is<ProjectileActionTriggerContext>())
            {
                return;
            }

            var context = act.Resolve<ProjectileActionTriggerContext>();
            ActionTriggerer.Release(context);
        }

        /// <summary>
        /// ACTs can fire events which trigger effects in this processor (projectiles being the main one).
        /// Certain events are generated by flow inside of this processor itself, and the event is then immediately processed.
        /// This was done so that all events would have a similar structure and process through the same branch of ProjectileComponent's CurrentHitEffects and DeathEffects.
        /// </summary>
        /// <param name="triggerEventID">TriggerEventID of trigger that fired</param>
        /// <param name="projectileEntity">Projectile entity in question</param>
        /// <param name="projectile">Projectile component of the projectile entity</param>
        /// <param name="triggeringTarget">Target that triggered this response</param>
        /// <param name="triggeredAtPosition">Position the trigger occured add</param>
        /// <param name="entityProcess">Entity process in question</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TriggerEventResponse(ProjectileTriggerEventID triggerEventID, Entity<Sim> projectileEntity, ProjectileComponent projectile, Target<Sim> triggeringTarget, Q64.Vector3 triggeredAtPosition, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Nothing happens while the simulation holds no entities.
            var entities = entityProcess.Entity.DB.Resolve(Sim.EntitiesCID);
            if (entities.HasCount == 0)
            {
                return;
            }

            // A setup event without additional hit effects is dropped; other events go on without
            // them.
            var setupEvent = triggerEventID == ProjectileTriggerEventID.AdditionalHitEffectsSetup;
            var hasAdditionalHitEffects = TryGetAdditionalHitEffects(projectile, entityProcess, out var additionalHitEffects);
            if (setupEvent && !hasAdditionalHitEffects)
            {
                return;
            }

            // Every event first fires the target-locked action at the triggering target, whether
            // or not it is the damage-in-range event.
            var actToTrigger = projectile.CurrentHitEffects.TargetLockedAction.ActionToTrigger;
            if (actToTrigger != default(SubjectID<Sim, ACTState>))
            {
                TriggerActionForProjectile(entityProcess, actToTrigger.Lookup<ActionBase>(entityProcess.Transaction), projectileEntity, projectile.Commander, triggeringTarget, triggerEventID);
            }

            if (projectile.CurrentHitEffects.DamageInRangeEvent != ProjectileTriggerEventID.Invalid && triggerEventID == projectile.CurrentHitEffects.DamageInRangeEvent)
            {
                var damagableTargetCommandersInRange = Setup_DamagableTargetCommandersInRange(entityProcess, projectileEntity, entities.Resolve(), projectile.AreaOfEffect, triggeredAtPosition, v => v);
                var targetLockedTarget = projectile.CurrentHitEffects.TargetLockedAction.OtherTarget;
                if (damagableTargetCommandersInRange != default(SubjectID<Sim, CommanderRelationCollection<Sim>>))
                {
                    foreach (var otherEntity in new EntitiesPerTeamEnumerable(entityProcess.Transaction, damagableTargetCommandersInRange.Lookup(entityProcess.Transaction)))
                    {
                        // When additional hit effects override the locked action, only the entity
                        // named by the locked target is hit.
                        if (setupEvent && additionalHitEffects.OverrideTargetLockedAction)
                        {
                            if (!otherEntity.DB.Inspect(targetLockedTarget.GetEntity<Sim>()).Equals(otherEntity.ID))
                            {
                                continue;
                            }
                        }

                        switch (targetLockedTarget.Type)
                        {
                            case ProjectileTargetType.Commander:
                                TriggerOnHitEffects(entityProcess, projectileEntity, projectile, otherEntity, triggeredAtPosition, projectile.CurrentHitEffects.DamageInRangeEvent);
                                break;
                            case ProjectileTargetType.SelfTargetCommander:
                            case ProjectileTargetType.SelfCommander:
                                {
                                    var projectileCommander = projectile.Commander.Lookup(entityProcess.Transaction);
                                    if (projectileCommander == null || otherEntity != projectileCommander)
                                    {
                                        break;
                                    }

                                    TriggerOnHitEffects(entityProcess, projectileEntity, projectile, projectileCommander, triggeredAtPosition, projectile.CurrentHitEffects.DamageInRangeEvent);
                                    // The projectile's own commander is hit at most once, and the
                                    // whole response stops after that hit.
                                    return;
                                }
                            default:
                                // Only Commander, SelfTargetCommander and SelfCommander targets
                                // are handled; any other type throws.
                                throw new InvalidOperationException($"Projectiles In Range Event does not support \"{targetLockedTarget.Type}\".");
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProjectileCreated(Entity<Sim> projectileEntity)
        {
            var entityProcess = projectileEntity.SimProcess<Sim, SimCreationPayload>();
            var projectileComponent = projectileEntity.GetComponent<ProjectileComponent>();
            TriggerEventResponse(ProjectileTriggerEventID.ProjectileCreated, projectileEntity, projectileComponent, default, default, entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProjectileCollided(Entity<Sim> projectileEntity, Entity<Sim> collidedWithEntity, Q64.Vector3 collisionPosition, CollisionMoment collisionType)
        {
            var entityProcess = projectileEntity.SimProcess<Sim, SimCreationPayload>();
            var projectileComponent = projectileEntity.GetComponent<ProjectileComponent>();

            // A collision responds only when additional hit effects exist and the collision moment
            // matches the one they fire on.
            if (!TryGetAdditionalHitEffects(projectileComponent, entityProcess, out var additionalHitEffects) || collisionType != additionalHitEffects.CollisionMomentThatFires)
            {
                return;
            }

            // Any failure to build the label ref is ignored; the default ref then reaches Lookup.
            entityProcess.Transaction.TryInitializeLabelRef(collidedWithEntity.ID, Target<Sim>.Label, out var collidedWithTarget);

            TriggerEventResponse(ProjectileTriggerEventID.AdditionalHitEffectsSetup, projectileEntity, projectileComponent, collidedWithTarget.Lookup(collidedWithEntity), collisionPosition, entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProjectileArrived(Entity<Sim> projectileEntity, Q64.Vector3 arrivalPosition, Entity<Sim> arrivalTargetEntity)
        {
            var entityProcess = projectileEntity.SimProcess<Sim, SimCreationPayload>();
            var projectileComponent = projectileEntity.GetComponent<ProjectileComponent>();

            entityProcess.Transaction.TryInitializeLabelRef(arrivalTargetEntity.ID, Target<Sim>.Label, out var arrivalTarget);

            TriggerEventResponse(ProjectileTriggerEventID.ProjectileArrived, projectileEntity, projectileComponent, arrivalTarget.Lookup(arrivalTargetEntity), arrivalPosition, entityProcess);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DetonateProjectile(Entity<Sim> projectileEntity, Q64.Vector3 detonationPosition, Entity<Sim> detonationTargetEntity)
        {
            var entityProcess = projectileEntity.SimProcess<Sim, SimCreationPayload>();
            var projectileComponent = projectileEntity.GetComponent<ProjectileComponent>();

            entityProcess.Transaction.TryInitializeLabelRef(detonationTargetEntity.ID, Target<Sim>.Label, out var detonationTarget);

            TriggerEventResponse(ProjectileTriggerEventID.ProjectileDetonated, projectileEntity, projectileComponent, detonationTarget.Lookup(detonationTargetEntity), detonationPosition, entityProcess);
        }

        /// <summary>
        /// Setup the default OnHitEffects, based on what valid targets were found by the projectile (if any). By default, only <see cref="ProjectileTargetType.Commander"/> effects get triggered
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TriggerWeaponHitEffects(Entity<Sim> projectileEntity, ProjectileComponent projectile, Target<Sim> hitTarget, Q64.Vector3 hitPosition, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            var entities = entityProcess.Entity.DB.Resolve(Sim.EntitiesCID);
            if (entities.HasCount == 0)
            {
                return;
            }

            (SubjectID<Sim, HeightCircle>, SubjectID<Sim, HeightRectangle>) areaOfEffect = (default, default);

            // The area of effect is used only when a damage-in-range event is configured;
            // otherwise the search uses an empty area.
            if (projectile.CurrentHitEffects.DamageInRangeEvent != ProjectileTriggerEventID.Invalid)
            {
                areaOfEffect = projectile.AreaOfEffect;
            }

            switch (projectile.WeaponHitEffects.FriendlyHit.ProjectileTargetType)
            {
                case ProjectileTargetType.Commander:
                    {
                        // The friendly hit searches with a predicate that is true for commanders
                        // that are not friendly to or the same as the projectile's commander.
                        if (TryGetOtherEntityCommander(entityProcess, projectileEntity, hitTarget, entities, areaOfEffect, projectile.WeaponHitEffects.FriendlyHit.ProjectileTargetType, v => !CommanderRelationHelper.IsFriendlyOrSelf(v, projectile.Commander.Lookup(entityProcess.Transaction)), out var commander))
                        {
                            TriggerOnHitEffects(entityProcess, projectileEntity, projectile, commander, hitPosition, ProjectileTriggerEventID.FriendlyHit);
                        }
                        break;
                    }

                case ProjectileTargetType.SelfCommander:
                    TriggerOnHitEffects(entityProcess, projectileEntity, projectile, projectile.Commander.Lookup(entityProcess.Transaction), hitPosition, ProjectileTriggerEventID.FriendlyHit);
                    break;

                default:
                    break;
            }

            switch (projectile.WeaponHitEffects.HostileHit.ProjectileTargetType)
            {
                case ProjectileTargetType.Commander:
                    {
                        // The hostile search passes commanders that are not hostile to the
                        // projectile's commander, mirroring the friendly case.
                        if (TryGetOtherEntityCommander(entityProcess, projectileEntity, hitTarget, entities, areaOfEffect, projectile.WeaponHitEffects.HostileHit.ProjectileTargetType, v => !CommanderRelationHelper.IsHostile(v, projectile.Commander.Lookup(entityProcess.Transaction)), out var commander))
                        {
                            TriggerOnHitEffects(entityProcess, projectileEntity, projectile, commander, hitPosition, ProjectileTriggerEventID.HostileHit);
                        }
                        break;
                    }

                case ProjectileTargetType.SelfCommander:
                    TriggerOnHitEffects(entityProcess, projectileEntity, projectile, projectile.Commander.Lookup(entityProcess.Transaction), hitPosition, ProjectileTriggerEventID.HostileHit);
                    break;

                default:
                    {
                        // Any other hostile target type searches with no relation filter at all.
                        if (TryGetOtherEntityCommander(entityProcess, projectileEntity, hitTarget, entities, areaOfEffect, projectile.WeaponHitEffects.HostileHit.ProjectileTargetType, v => true, out var commander))
                        {
                            TriggerOnHitEffects(entityProcess, projectileEntity, projectile, commander, hitPosition, ProjectileTriggerEventID.HostileHit);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Trigger the OnHitEffects, the default effect is to damage or heal the target
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TriggerOnHitEffects(EntityProcess<Sim, SimCreationPayload> entityProcess, Entity<Sim> projectileEntity, ProjectileComponent projectile, Entity<Sim> hitEntity, Q64.Vector3 hitPosition, ProjectileTriggerEventID triggerEventID)
        {
            // Dead entities receive no hit effects.
            if (!hitEntity.Alive)
            {
                return;
            }

            var actionToTrigger = projectile.CurrentHitEffects.OtherEntityTargetLockedAction.ActionToTrigger;
            if (actionToTrigger != default(SubjectID<Sim, ACTState>))
            {
                // The hit entity is wrapped as a weak target, so the action keeps no strong
                // reference to it.
                TriggerActionForProjectile(entityProcess, actionToTrigger.Lookup<ActionBase>(entityProcess.Transaction), projectileEntity, projectile.Commander, hitEntity.ID.GetRef<Sim>().Resolve(entityProcess.Transaction, WeakTarget<Sim>.Label).Lookup(hitEntity), triggerEventID);
                return;
            }
        }

        /// <summary>
        /// Trigger a projectiles act, this will queue up an action for execution
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TriggerActionForProjectile(EntityProcess<Sim, SimCreationPayload> entityProcess, ActionBase actionToTrigger, Entity<Sim> projectileEntity, Entity<Sim> projectileCommander, Target<Sim> target, ProjectileTriggerEventID triggerEventID)
        {
            // A state whose action cannot be looked up fails loudly here rather than queueing an
            // empty command.
            if (actionToTrigger == null)
            {
                throw new InvalidOperationException($"Projectile {projectileEntity} attempted to trigger an invalid action");
            }

            var parameters = ActionTriggerer.Reserve();
            parameters.Sim = projectileEntity.Simulation;
            parameters.Creator = projectileEntity;
            parameters.Source = projectileEntity;
            parameters.Target = target;
            parameters.EntityProcess = entityProcess;
            parameters.InitialActor = projectileCommander;
            parameters.PerceptionGrantingEntity = projectileEntity;
            // The action runs on the current frame, not a later one.
            parameters.ExecuteOnFrame = EntitySystem.CurrentFrame;
            parameters.ValueBags.InitializeDefaultValueBag(actionToTrigger.DefaultVariables);
            // The parent event value is written only for a non-default event ID, so actions
            // triggered with the default ID get no parent-event bag.
            if (triggerEventID != default)
            {
                parameters.ValueBags.InitializeValueBag<EventID>(ActionBase.sParentEventValueBagLabel).Value = triggerEventID;
            }

            var command = ActionStarter.CreateCommand(actionToTrigger, parameters);
            ActionStarter.Process(command, default, default);
        }


        /// <summary>
        /// Lets calls go through the explicit interface implementation below.
        /// </summary>
        private IActionTriggerer<ProjectileActionTriggerContext, ProjectileActionTriggerParameters> ActionTriggerer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => this;
        }

        /// <summary>
        /// IActionTriggerer
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        ProjectileActionTriggerContext IActionTriggerer<ProjectileActionTriggerContext, ProjectileActionTriggerParameters>.Reserve(ProjectileActionTriggerParameters parameters)
        {
            var context = mActionTriggerContextPool.Reserve();
            context.Initialize(parameters);

            return context;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IActionTriggerer<ProjectileActionTriggerContext, ProjectileActionTriggerParameters>.Release(ProjectileActionTriggerContext actionTriggerContext)
        {
            // Raising termination inside Release means ActionThreadTerminatedEventHandler calls
            // Release again for the same context once the event is handled.
            actionTriggerContext.Entity.Global.SafeEnqueue(new ActionThreadTerminatedEvent { RegistryIndex = actionTriggerContext.Index });

            // The context returns to the pool after the event is enqueued, so the event carries
            // only its index.
            mActionTriggerContextPool.Release(actionTriggerContext);
        }
    }
}
