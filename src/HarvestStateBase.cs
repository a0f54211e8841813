using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Entities.Lookup;
using Carbon.Core.Events;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Physics;
using Carbon.Core.Physics.Q64;
using Carbon.Core.Properties;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	/// <summary>
	/// Base for the harvester state machine. Enter may refuse a transition by returning false, and
	/// Exit runs on the old state only after the new state's Enter has succeeded.
	/// </summary>
	public abstract class HarvestStateBase
	{
		#region State Transitional Logic

        public abstract bool Enter(HarvestStatePayload payload);
        public abstract void Exit(HarvestStatePayload payload);
		public abstract bool OnTickState(HarvestStatePayload payload);

        #endregion

        #region State Helper Methods

        /// <summary>
        /// True when the harvester stands within interactionRange of the target, widened by the
        /// margin of error. A target (or harvester) that is not on the map always yields false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool IsHarvesterCloseEnough(Entity<Sim> harvester, Entity<Sim> target, Real interactionRange)
        {
	        PositionComponent targetShape = target.As<PositionComponent>();
            if (targetShape == null || !harvester.Has<PositionComponent>())
                return false;

            // The reach is measured between the two positions and widened by the margin of error,
            // as a mover sent within a range stops at its edge.
            return DistanceChecks.CenterToCenter.InRange2D(harvester, PositionComponent.GetPosition2(target), interactionRange + kMarginOfError);
        }

        /// <summary>
        /// How far past its reach a harvester still counts as close enough.
        /// </summary>
        private static readonly Real kMarginOfError = Real.Epsilon1;

        /// <summary>
        /// A state that answers a harvester event (a node queued up to, a failed move, ...)
        /// overrides this; the others let it pass.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void GetCustomEventResponse(HarvesterTriggerEventPayload payload)
        {
        }

        /// <summary>
        /// The harvester processor compares the result of this method to decide whether a
        /// transition is a no-op, so each state must return its own concrete type.
        /// </summary>
        public abstract System.Type GetType();
        #endregion
	}
}
