/*
 * Pooled external event naming a harvester entity and a node entity; both properties have private
 * setters, so only GetEvent and Clone fill them.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Maintenance;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
	public sealed class HarvesterCurrentNodeUpdatedEvent : ExternalEvent<HarvesterCurrentNodeUpdatedEvent>
	{
		private Entity<Sim> mHarvester;
		private Entity<Sim> mNode;

		public Entity<Sim> Harvester
		{
			get { return mHarvester; }
			private set { mHarvester = value; }
		}

		public Entity<Sim> Node
		{
			get { return mNode; }
			private set { mNode = value; }
		}

		static HarvesterCurrentNodeUpdatedEvent()
		{
		}

		/// <summary>
		/// Acquires a separate pooled instance and copies both entity handles into it, leaving this
		/// instance unchanged.
		/// </summary>
		public override HarvesterCurrentNodeUpdatedEvent Clone()
		{
			HarvesterCurrentNodeUpdatedEvent NodeUpdatedEvent = Pool.Acquire();
			NodeUpdatedEvent.mHarvester = mHarvester;
			NodeUpdatedEvent.mNode = mNode;
			return NodeUpdatedEvent;
		}

		/// <summary>
		/// Sets both fields of the acquired instance, so no value from an earlier use of it
		/// survives.
		/// </summary>
		public static HarvesterCurrentNodeUpdatedEvent GetEvent(Entity<Sim> harvester, Entity<Sim> node)
		{
			HarvesterCurrentNodeUpdatedEvent NodeUpdatedEvent = Pool.Acquire();
			NodeUpdatedEvent.mHarvester = harvester;
			NodeUpdatedEvent.mNode = node;
			return NodeUpdatedEvent;
		}

		protected override void OnEventReleased()
		{
		}
	}
}
