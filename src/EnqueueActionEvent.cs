/*
 * Pooled synchronous event that asks for an action to be queued on an executing entity. It carries
 * the commander, principal, accessory target, completion event type and optional callbacks, state
 * and trigger context. GetEvent sets every property, starting ExecuteImmediately at true and
 * EfficiencyScalar at 1. DeferExecutionUntilNextProcessorUpdate and SetEfficiencyScalar adjust
 * those two afterwards. OnEventReleased resets all properties so no reference survives in the
 * pool.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pathfinding;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    public sealed class EnqueueActionEvent : SynchronousEvent<EnqueueActionEvent>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static EnqueueActionEvent GetEvent(
            ActionBase action,
            Entity<Sim> executingEntity,
            Entity<Sim> executingCommander,
            Entity<Sim> principal,
            ActionCollectionCompletionEventType actionCollectionCompletionEventType,
            Target<Sim> accessory,
            bool reportFailedValidation = false,
            ActionStateContainer externalStateContainer = null,
            ActionThreadDelegate onActionThreadTerminated = null,
            IActionTriggerContext actionTriggerContext = null)
        {
            // Every property is assigned below, so values left from an earlier use of the pooled
            // instance never carry into this one, whatever the release reset them to.
            var entity = GetPooledObject();
            entity.Action = action;
            entity.ExecutingEntity = executingEntity;
            entity.ExecutingCommander = executingCommander;
            entity.Principal = principal;
            entity.ActionCompletionEventType = actionCollectionCompletionEventType;
            entity.Accessory = accessory;
            // Starts true. Call DeferExecutionUntilNextProcessorUpdate after GetEvent to clear it,
            // because a later GetEvent sets it back.
            entity.ExecuteImmediately = true;
            // Neutral scalar of 1 unless SetEfficiencyScalar changes it after GetEvent.
            entity.EfficiencyScalar = 1;
            entity.ExternalStateContainer = externalStateContainer;
            entity.OnActionThreadTerminated = onActionThreadTerminated;
            entity.ActionTriggerContext = actionTriggerContext;
            entity.ReportFailedValidation = reportFailedValidation;

            return entity;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeferExecutionUntilNextProcessorUpdate()
        {
            // Only turns immediate execution off; nothing on this event turns it back on except a
            // new GetEvent.
            ExecuteImmediately = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetEfficiencyScalar(Real efficiencyScalar)
        {
            // Stored as given. No range is enforced here, so zero or negative values pass through.
            EfficiencyScalar = efficiencyScalar;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Action = default;
            ExecutingEntity = null;
            ExecutingCommander = null;
            Principal = null;
            Accessory = default;
            ActionCompletionEventType = ActionCollectionCompletionEventType.None;
            // Reset to false although GetEvent starts it at true; the reset value is never seen
            // because GetEvent assigns it anew.
            ExecuteImmediately = false;
            // Matches the value GetEvent starts with.
            EfficiencyScalar = 1;
            ExternalStateContainer = null;
            OnActionThreadTerminated = default;
            ActionTriggerContext = default;
            ReportFailedValidation = false;
        }

        public ActionBase Action { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Entity<Sim> ExecutingEntity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Entity<Sim> ExecutingCommander { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Entity<Sim> Principal { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public ActionCollectionCompletionEventType ActionCompletionEventType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Target<Sim> Accessory { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// True from GetEvent until DeferExecutionUntilNextProcessorUpdate clears it.
        /// </summary>
        public bool ExecuteImmediately { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public Real EfficiencyScalar { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public ActionStateContainer ExternalStateContainer { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public ActionThreadDelegate OnActionThreadTerminated { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        public IActionTriggerContext ActionTriggerContext { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// If you wish for validation result information to be notified back to the caller. This is useful for when you have UI displaying progress or
        /// failure information regarding the action.
        /// This flag will let the Logic Processor notify back.
        /// </summary>
        public bool ReportFailedValidation { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
    }
}
