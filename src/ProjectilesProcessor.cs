using Q64 = Carbon.Core.Numerics.Q64;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Core.Services;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Flies the projectiles: each tick every projectile's state moves it towards its target; a
    /// projectile that arrives hits what it flew at with its weapon (a WeaponHitEvent, which the
    /// hit processor applies to the target's vitals) and the triggers of its attributes run; a
    /// projectile that detonates on arrival, or whose lifetime is over, is despawned.
    /// </summary>
    [SystemBinding("/root/sim/processors")]
    public sealed partial class ProjectilesProcessor : SimProcessorBase, IActionTriggerer<ProjectileActionTriggerContext, ProjectileActionTriggerParameters>, IUse<IFrameController>
    {
        /// <summary>
        /// Label under which the projectile's current state is recorded, paired with sTargetLabel
        /// for its target.
        /// </summary>
        private static readonly Name sCurrentStateLabel = new Name("CurrentState");

        private static readonly Name sTargetLabel = new Name("Target");

        private EntityProcess<Sim, SimCreationPayload> mEntityProcess;

        private Q64.Real mDeltaTime;

        /// <summary>
        /// Initial pool capacity for trigger contexts; 40 * 60 = 2400 contexts before the pool has
        /// to grow by kActionTriggerContextPoolGrowth.
        /// </summary>
        private const int kActionTriggerContextPoolSize = 40 * 60;

        private const int kActionTriggerContextPoolGrowth = 10;

        private readonly StackPool<ProjectileActionTriggerContext> mActionTriggerContextPool;

        private readonly Action<Entity<Sim>, IConsistencyRecord> mProcessProjectilesDelegate;

        /// <summary>
        /// The projectiles that are ticked, in the order their components were attached.
        /// </summary>
        private readonly Carbon.Core.Collections.Collection<Entity<Sim>> mProcessComponentCollection = new Carbon.Core.Collections.Collection<Entity<Sim>>();

        /// <summary>
        /// One payload serves every projectile state's tick.
        /// </summary>
        private readonly ProjectileStatePayload mPayload = new ProjectileStatePayload();

        private IFrameController mFrameController;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProjectilesProcessor()
            : base(SimProfilerCategory.Other, nameof(ProjectilesProcessor))
        {
            mActionTriggerContextPool = new StackPool<ProjectileActionTriggerContext>(kActionTriggerContextPoolSize, kActionTriggerContextPoolGrowth);
            mProcessProjectilesDelegate = ProcessProjectiles;
        }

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
            // The process is cached first because every handler below reads it through
            // mEntityProcess, not through a parameter.
            mEntityProcess = entityProcess;
            mDeltaTime = ((SimulationBase)entityProcess).Settings.DeltaTime;

            ProjectileComponent.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);

            mEntityProcess.AddHandler<ProjectileComponentAttachedEvent>(ProjectileComponentAttachedEventHandler);
            mEntityProcess.AddHandler<ProjectileCreatedEvent<Sim>>(ProjectileCreatedEventHandler);
            mEntityProcess.AddHandler<ProjectileCollidedEvent<Sim>>(ProjectileCollidedEventHandler);
            mEntityProcess.AddHandler<ProjectileArrivedEvent<Sim>>(ProjectileArrivedEventHandler);
            mEntityProcess.AddHandler<DetonateProjectileEvent<Sim>>(DetonateProjectileEventHandler);
            mEntityProcess.AddHandler<TargetCandidatesChangedEvent>(TargetCandidatesChangedEventHandler);
            mEntityProcess.AddHandler<EntitiesKilledEvent>(EntitiesKilledEventHandler);
            mEntityProcess.AddHandler<ActionThreadTerminatedEvent>(ActionThreadTerminatedEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // Deregistration mirrors OnInitialize handler by handler, so a handler added there
            // must also be removed here.
            mEntityProcess.RemoveHandler<ProjectileComponentAttachedEvent>(ProjectileComponentAttachedEventHandler);
            mEntityProcess.RemoveHandler<ProjectileCreatedEvent<Sim>>(ProjectileCreatedEventHandler);
            mEntityProcess.RemoveHandler<ProjectileCollidedEvent<Sim>>(ProjectileCollidedEventHandler);
            mEntityProcess.RemoveHandler<ProjectileArrivedEvent<Sim>>(ProjectileArrivedEventHandler);
            mEntityProcess.RemoveHandler<DetonateProjectileEvent<Sim>>(DetonateProjectileEventHandler);
            mEntityProcess.RemoveHandler<TargetCandidatesChangedEvent>(TargetCandidatesChangedEventHandler);
            mEntityProcess.RemoveHandler<EntitiesKilledEvent>(EntitiesKilledEventHandler);
            mEntityProcess.RemoveHandler<ActionThreadTerminatedEvent>(ActionThreadTerminatedEventHandler);

            mProcessComponentCollection.Clear();
            mEntityProcess = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Projectiles that are gone are dropped first; those attached while processing wait
            // for the next tick.
            mProcessComponentCollection.RemoveAll(projectileEntity => !projectileEntity.IsAlive || !projectileEntity.HasComponent<ProjectileComponent>());

            var projectiles = mProcessComponentCollection.ToArray();
            for (int i = 0; i < projectiles.Length; i++)
            {
                mProcessProjectilesDelegate(projectiles[i], consistencyRecord);
            }
        }

        /// <summary>
        /// Advances one projectile's state by a tick and moves it into the next state when the tick
        /// asks for one. A null CurrentState means the projectile is finished or idle and is
        /// skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessProjectiles(Entity<Sim> entity, IConsistencyRecord consistencyRecord)
        {
            if (!entity.IsAlive)
            {
                return;
            }

            var projectile = entity.GetComponent<ProjectileComponent>();
            var currentState = projectile.CurrentState;
            if (currentState == null)
            {
                return;
            }

            var payload = mPayload;
            payload.DeltaTime = mDeltaTime;
            payload.EntityProcess = mEntityProcess;

            var nextState = currentState.Tick(entity, payload, mDeltaTime);

            // it is possible for a state to trigger events that cause the owning entity to be
            // killed. If this happens, we should not try and update any internal state.
            if (!entity.IsAlive || projectile.CurrentState != currentState)
            {
                return;
            }

            // The same state means "stay in the current state"; any other names the state to
            // enter, and none means the flight is finished.
            if (nextState != currentState)
            {
                TransitionStates(entity, projectile, currentState, nextState, payload);
            }

            consistencyRecord?.AddElement(sCurrentStateLabel, projectile.CurrentState != null ? projectile.CurrentState.GetChecksum() : 0);
            consistencyRecord?.AddElement(sTargetLabel, projectile.Target.GetChecksum());
        }

        /// <summary>
        /// Runs the exit of the old state, then the enter of the new state, which becomes the
        /// current one. A null toState only clears the current state.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TransitionStates(Entity<Sim> entity, ProjectileComponent projectile, ProjectileStateBase fromState, ProjectileStateBase toState, ProjectileStatePayload payload)
        {
            if (fromState != null)
            {
                fromState.Exit(entity, payload);
            }

            if (toState != null)
            {
                toState.Enter(entity, payload);
                projectile.CurrentState = toState;
            }
            else
            {
                projectile.CurrentState = null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProjectileCreatedEventHandler(ProjectileCreatedEvent<Sim> ev)
        {
            OnProjectileCreated(ev.ProjectileEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProjectileComponentAttachedEventHandler(ProjectileComponentAttachedEvent ev)
        {
            // Only projectiles added here get ticked by DoProcess.
            mProcessComponentCollection.Add(ev.AttachedToEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProjectileCollidedEventHandler(ProjectileCollidedEvent<Sim> ev)
        {
            OnProjectileCollided(ev.ProjectileEntity, ev.CollidedWithEntity, ev.CollisionPosition, ev.CollisionType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProjectileArrivedEventHandler(ProjectileArrivedEvent<Sim> ev)
        {
            OnProjectileArrived(ev.ProjectileEntity, ev.ArrivalPosition, ev.ArrivalTargetEntity);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DetonateProjectileEventHandler(DetonateProjectileEvent<Sim> ev)
        {
            DetonateProjectile(ev.ProjectileEntity, ev.DetonationPosition, ev.DetonationTargetEntity);
        }

        /// <summary>
        /// A projectile whose targeting picks a new attack target flies at that target from now on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TargetCandidatesChangedEventHandler(TargetCandidatesChangedEvent ev)
        {
            // Target-candidate changes from entities without a projectile component are ignored.
            if (!ev.TargetingEntity.TryGetComponent<ProjectileComponent>(out var projectileComponent) || projectileComponent == null)
            {
                return;
            }

            // Nothing changes when there is no candidate; the projectile keeps flying where it
            // last aimed.
            if (!ev.NewTargetCandidates.AttackTarget.TargetIsValid)
            {
                return;
            }

            projectileComponent.Target = ev.NewTargetCandidates.AttackTarget;
        }

        /// <summary>
        /// React when any entities within the simulation are killed. This is used for things like interrupting projectiles afflicted with a singular target when it dies.
        /// A projectile whose single target dies flies on to where the target was.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EntitiesKilledEventHandler(EntitiesKilledEvent ev)
        {
            foreach (var killed in ev.KilledEntities)
            {
                var killedEntity = killed.Key;
                for (int i = 0; i < mProcessComponentCollection.Count; i++)
                {
                    var projectile = mProcessComponentCollection[i].GetComponent<ProjectileComponent>();
                    if (projectile == null || !projectile.Target.TargetIsValid || !projectile.Target.UseTargetEntity || projectile.Target.TargetEntity != killedEntity)
                    {
                        continue;
                    }

                    projectile.Target = Target<Sim>.Create(projectile.LastKnownTargetPosition);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ActionThreadTerminatedEventHandler(ActionThreadTerminatedEvent ev)
        {
            // Terminations of other action kinds are skipped; only this processor's own contexts
            // go back to its pool.
            if (ev.Thread == null || !(ev.Thread.ActionTriggerContext is ProjectileActionTriggerContext context))
            {
                return;
            }

            ActionTriggerer.Release(context);
        }

        /// <summary>
        /// Events of a projectile's flight fire the triggers of its attributes for that event.
        /// Certain events are generated by flow inside of this processor itself, and the event is then immediately processed.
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
            var eventTriggers = projectile.Attributes.EventTriggers;
            if (eventTriggers == null)
            {
                return;
            }

            // Every trigger of the event fires its action at the triggering target.
            foreach (var trigger in eventTriggers)
            {
                if (trigger == null || trigger.EventID != triggerEventID)
                {
                    continue;
                }

                TriggerActionForProjectile(entityProcess, trigger.TriggeredAction?.Resolved?.Action, projectileEntity, projectile.LaunchingCommander, triggeringTarget.TargetIsValid ? triggeringTarget : Target<Sim>.Create(triggeredAtPosition), triggerEventID);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProjectileCreated(Entity<Sim> projectileEntity)
        {
            var entityProcess = mEntityProcess;
            var projectileComponent = projectileEntity.GetComponent<ProjectileComponent>();
            TriggerEventResponse(ProjectileTriggerEventID.OnCreated, projectileEntity, projectileComponent, default, PositionComponent.GetPosition3(projectileEntity), entityProcess);
        }

        /// <summary>
        /// A collision fires the projectile's triggers of the collision moment (its contact
        /// beginning or ending) at what it collided with.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProjectileCollided(Entity<Sim> projectileEntity, Entity<Sim> collidedWithEntity, Q64.Vector3 collisionPosition, CollisionMoment collisionType)
        {
            var entityProcess = mEntityProcess;
            var projectileComponent = projectileEntity.GetComponent<ProjectileComponent>();

            if (projectileComponent == null)
            {
                return;
            }

            var collidedWithTarget = collidedWithEntity.IsAlive ? Target<Sim>.Create(collidedWithEntity) : Target<Sim>.None;
            var triggerEventID = collisionType == CollisionMoment.Enter ? ProjectileTriggerEventID.OnCollisionEnter : ProjectileTriggerEventID.OnCollisionExit;

            TriggerEventResponse(triggerEventID, projectileEntity, projectileComponent, collidedWithTarget, collisionPosition, entityProcess);
        }

        /// <summary>
        /// The projectile hits what it arrived at, its arrival triggers run, and it detonates there
        /// when it detonates on arrival.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProjectileArrived(Entity<Sim> projectileEntity, Q64.Vector3 arrivalPosition, Entity<Sim> arrivalTargetEntity)
        {
            var entityProcess = mEntityProcess;
            var projectileComponent = projectileEntity.GetComponent<ProjectileComponent>();
            if (projectileComponent == null)
            {
                return;
            }

            var arrivalTarget = arrivalTargetEntity.IsAlive ? Target<Sim>.Create(arrivalTargetEntity) : Target<Sim>.None;

            TriggerWeaponHitEffects(projectileEntity, projectileComponent, arrivalTarget, arrivalPosition, entityProcess);

            TriggerEventResponse(ProjectileTriggerEventID.OnArrival, projectileEntity, projectileComponent, arrivalTarget, arrivalPosition, entityProcess);

            if (projectileComponent.Attributes.DetonateOnArrival)
            {
                DetonateProjectile(projectileEntity, arrivalPosition, arrivalTargetEntity);
            }
        }

        /// <summary>
        /// The projectile's detonation triggers run and it is despawned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DetonateProjectile(Entity<Sim> projectileEntity, Q64.Vector3 detonationPosition, Entity<Sim> detonationTargetEntity)
        {
            var entityProcess = mEntityProcess;
            var projectileComponent = projectileEntity.GetComponent<ProjectileComponent>();
            if (projectileComponent == null)
            {
                return;
            }

            var detonationTarget = detonationTargetEntity.IsAlive ? Target<Sim>.Create(detonationTargetEntity) : Target<Sim>.None;

            TriggerEventResponse(ProjectileTriggerEventID.OnDetonation, projectileEntity, projectileComponent, detonationTarget, detonationPosition, entityProcess);

            projectileComponent.CurrentState = null;
            entityProcess.Post(TriggerEntityDespawnEvent.GetEvent(projectileEntity));
        }

        /// <summary>
        /// A projectile launched by a weapon hits for that weapon: the hit is reported as the
        /// weapon's hit of the entity the projectile arrived at (the hit processor applies it),
        /// and the weapon's on-hit action runs on that entity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TriggerWeaponHitEffects(Entity<Sim> projectileEntity, ProjectileComponent projectile, Target<Sim> hitTarget, Q64.Vector3 hitPosition, EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            if (projectile.WeaponProxy == WeaponProxy.None || !hitTarget.TargetIsValid)
            {
                return;
            }

            var shotDirection = (hitPosition - projectile.LastKnownTargetPosition).LongEnough()
                ? (hitPosition - projectile.LastKnownTargetPosition).Normalized
                : PositionComponent.GetForward3(projectileEntity);
            entityProcess.Post(WeaponHitEvent.GetEvent(hitTarget, hitPosition, shotDirection, projectile.WeaponProxy.Attributes, projectile.LaunchingEntity, projectile.WeaponProxy.WeaponHolder));

            TriggerOnHitEffects(entityProcess, projectileEntity, projectile, hitTarget.TargetEntity, hitPosition, ProjectileTriggerEventID.OnArrival);
        }

        /// <summary>
        /// Trigger the OnHitEffects: the weapon's on-hit action on the hit entity
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TriggerOnHitEffects(EntityProcess<Sim, SimCreationPayload> entityProcess, Entity<Sim> projectileEntity, ProjectileComponent projectile, Entity<Sim> hitEntity, Q64.Vector3 hitPosition, ProjectileTriggerEventID triggerEventID)
        {
            // Dead entities receive no hit effects.
            if (!hitEntity.IsAlive)
            {
                return;
            }

            var actionToTrigger = projectile.WeaponProxy.OnShotHitAction;
            if (actionToTrigger != null)
            {
                TriggerActionForProjectile(entityProcess, actionToTrigger, projectileEntity, projectile.LaunchingCommander, Target<Sim>.Create(hitEntity), triggerEventID);
            }
        }

        /// <summary>
        /// Trigger a projectiles act, this will queue up an action for execution
        /// on its target
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TriggerActionForProjectile(EntityProcess<Sim, SimCreationPayload> entityProcess, ActionBase actionToTrigger, Entity<Sim> projectileEntity, Entity<Sim> projectileCommander, Target<Sim> target, ProjectileTriggerEventID triggerEventID)
        {
            // A trigger without an action does nothing.
            if (actionToTrigger == null)
            {
                return;
            }

            // An entity target is the principal of the action; a position is its accessory, with
            // the projectile as the principal.
            var principal = target.TargetIsValid && target.UseTargetEntity ? target.TargetEntity : projectileEntity;
            var context = ActionTriggerer.Reserve(new ProjectileActionTriggerParameters(projectileEntity));
            entityProcess.Post(EnqueueActionEvent.GetEvent(actionToTrigger, projectileEntity, projectileCommander, principal,
                ActionCollectionCompletionEventType.None, target, actionTriggerContext: context));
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
        /// The action faces the way the projectile flies.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        ProjectileActionTriggerContext IActionTriggerer<ProjectileActionTriggerContext, ProjectileActionTriggerParameters>.Reserve(ProjectileActionTriggerParameters parameters)
        {
            var context = mActionTriggerContextPool.Reserve();
            var orientation = parameters.ProjectileEntity.GetComponent<OrientationComponent>();
            context.Orientation = orientation != null ? orientation.Orientation2 : default;

            return context;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void IActionTriggerer<ProjectileActionTriggerContext, ProjectileActionTriggerParameters>.Release(ProjectileActionTriggerContext actionTriggerContext)
        {
            // The context returns to the pool with its orientation cleared.
            actionTriggerContext.Orientation = default;
            mActionTriggerContextPool.Release(actionTriggerContext);
        }
    }
}
