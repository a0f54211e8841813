/*
 * Pooled external event that either gives a commander entity a view target or, in its remove form,
 * carries only the commander. Each of the two GetEvent overloads sets IsRemove to mark its form,
 * Clone rebuilds through the matching overload, and release resets every field.
 */
using Carbon.Assets;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed class AICommanderViewportEvent : ExternalEvent<AICommanderViewportEvent>
	{
		public Entity<Sim> CommanderEntity { get; private set; }
		public Entity<Sim> ViewTargetEntity { get; private set; }
		public bool IsRemove { get; private set; }

		static AICommanderViewportEvent()
		{
			InitializePool(200);
		}

		[System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
		public AICommanderViewportEvent()
		{ }

		public override AICommanderViewportEvent Clone()
		{
			// Branching on IsRemove keeps the clone's form, because the one-argument overload
			// forces the target to None and IsRemove to true.
			if (IsRemove)
			{
				return GetEvent(CommanderEntity);
			}

			return GetEvent(CommanderEntity, ViewTargetEntity);
		}

		public static AICommanderViewportEvent GetEvent(Entity<Sim> commanderEntity)
		{
			var ev = Reserve();

			ev.CommanderEntity = commanderEntity;
			ev.ViewTargetEntity = Entity<Sim>.None;
			ev.IsRemove = true;

			return ev;
		}

		public static AICommanderViewportEvent GetEvent(Entity<Sim> commanderEntity, Entity<Sim> targetEntity)
		{
			var ev = Reserve();

			ev.CommanderEntity = commanderEntity;
			ev.ViewTargetEntity = targetEntity;
			ev.IsRemove = false;

			return ev;
		}

		protected override void OnEventReleased()
		{
			CommanderEntity = Entity<Sim>.None;
			ViewTargetEntity = Entity<Sim>.None;
			IsRemove = false;
		}
	}
}
