/*
 * Pooled external event carrying a target entity, a list of buff attributes and a modification
 * operation. GetEvent records the target, appends the given buffs to the instance's own collection
 * and stores the operation. Release clears all three.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using System.Collections.Generic;

namespace Carbon.Simulation
{
	public sealed class NotifyBuffRequestEvent : ExternalEvent<NotifyBuffRequestEvent>
	{
		public readonly Collection<BuffAttributes> BuffsToApply;
		public Entity<Sim> EntityToBuff { get; private set; }
		public ModificationOperation BuffModification { get; private set; }

		static NotifyBuffRequestEvent()
		{
			InitializePool(400);
		}

		[System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
		public NotifyBuffRequestEvent()
		{
			// Allocated once per pooled instance and then reused, so GetEvent's AddRange depends
			// on the Clear in OnEventReleased to start from an empty collection.
			BuffsToApply = new Collection<BuffAttributes>(5);
		}

		public static NotifyBuffRequestEvent GetEvent(Entity<Sim> entityToBuff, ICollection<BuffAttributes> buffsToApply, ModificationOperation buffModification)
		{
			var evt = Reserve();

			evt.EntityToBuff = entityToBuff;
			evt.BuffsToApply.AddRange(buffsToApply);
			evt.BuffModification = buffModification;

			return evt;
		}

		public override NotifyBuffRequestEvent Clone()
		{
			return GetEvent(EntityToBuff, BuffsToApply, BuffModification);
		}

		protected override void OnEventReleased()
		{
			BuffsToApply.Clear();
			EntityToBuff = Entity<Sim>.None;
			BuffModification = 0;
		}
	}
}
