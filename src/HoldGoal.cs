using Q64 = Carbon.Core.Numerics.Q64;
using Carbon.Core.Entities;
using Carbon.Core.Numerics;

namespace Carbon.Simulation
{
	/// <summary>
	/// Shared goal that keeps a unit where it stands: entering it stops the unit's movement and
	/// pending move order and notes the position it holds.
	/// </summary>
	public sealed class HoldGoal : SingletonGoalBase<HoldGoal>
	{
		public override bool ShouldExitIfNotLast(Entity<Sim> entity)
		{
			// The unit counts as holding once it is within 0.2 world units of the goal position.
			// Both components must be present on the entity.
			return (entity.GetComponent<PositionComponent>().Position3 - entity.GetComponent<HoldGoalComponent>().GoalPosition).Magnitude < Q64.Real.One / 5;
		}
		
		public override void Enter(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			HoldGoalComponent holdGoalComponent = entity.GetComponent<HoldGoalComponent>() ?? entity.AddComponent(HoldGoalComponent.Reserve());
			holdGoalComponent.GoalPosition = PositionComponent.GetPosition3(entity);

			StopGoal.StopMoving(entity, entityProcess);
		}

		public override void Tick(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			
		}
	}
}
