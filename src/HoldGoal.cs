using Q64 = Carbon.Core.Numerics.Q64;
using Carbon.Core.Entities;
using Carbon.Core.Numerics;

namespace Carbon.Simulation
{
	public sealed class HoldGoal : SingletonGoalBase<HoldGoal>
	{
		public override bool ShouldExitIfNotLast(Entity<Sim> entity)
		{
			// The unit counts as holding once it is within 0.2 world units of the goal position.
			// Both components must be present on the entity.
			return (entity.GetComponent<TransformComponent>().Position - entity.GetComponent<HoldGoalComponent>().GoalPosition).Magnitude < new Q64.Real(0.2d);
		}
		
		public override void Enter(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			
		}

		public override void Tick(Entity<Sim> entity, EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			
		}
	}
}
