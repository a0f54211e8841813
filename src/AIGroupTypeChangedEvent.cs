/*
 * Pooled event that carries an AI group entity and its new AIGroupType, generic over the entity
 * type; instances come from GetEvent, which reserves one from the pool and fills both fields.
 */
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	[ExternalEventUsage, FullyAppliedProcess]
	public sealed class AIGroupTypeChangedEvent<TEntity> : ExternalEvent<AIGroupTypeChangedEvent<TEntity>> where TEntity : EntityType
	{
		public AIGroupType aiGroupType;
		public Entity<TEntity> aiGroup;

		static AIGroupTypeChangedEvent()
		{
			// The static constructor runs once per closed generic type, so each TEntity gets its
			// own pool of 160 instances.
			InitializePool(160);
		}


		#region Overloaded AsynchronousEvent<AIGroupTypeChangedEvent<TEntity>> Methods

		public override AIGroupTypeChangedEvent<TEntity> Clone()
		{
			// Clone goes through GetEvent, so the copy is also drawn from the pool.
			return GetEvent(aiGroup, aiGroupType);
		}

		protected override void OnEventReleased()
		{
			aiGroupType = AIGroupType.Attack;
		}
		#endregion

		public static AIGroupTypeChangedEvent<TEntity> GetEvent 
			(Entity<TEntity> aiGroup, AIGroupType aiGroupType)
		{
			var newEvent = Reserve();
			newEvent.aiGroupType = aiGroupType;
			newEvent.aiGroup = aiGroup;
			return newEvent;
		}
	}
}
