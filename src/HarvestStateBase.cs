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
        /// True when a square of side interactionRange, centered on the harvester and widened by
        /// the margin of error, overlaps any collision slice of the target. A target with no slices
        /// always yields false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool IsHarvesterCloseEnough(Entity<Sim> harvester, Entity<Sim> target, Real interactionRange)
        {
	        Shape<Sim> targetShape = target.As<Shape<Sim>>();
            ReadOnlyBuffer<RectF> slices = targetShape.CollisionData.Slices;
            int count = slices.Count;

            for (int i = 0; i < count; i++)
            {
	            // The query rect does not change between iterations, so building it inside the
	            // loop gives the same result every pass.
	            BoundingRect<Sim> queryRect = BoundingRect<Sim>.GetRect(interactionRange, interactionRange);
	            queryRect = queryRect.Translate(harvester.GetPosition()).AddMarginOfError();
	            if (queryRect.Overlaps(slices[i]))
		            return true;
            }

            return false;
        }

        /// <summary>
        /// The harvester processor compares the result of this method to decide whether a
        /// transition is a no-op, so each state must return its own concrete type.
        /// </summary>
        public abstract System.Type GetType();
        #endregion
	}
}
