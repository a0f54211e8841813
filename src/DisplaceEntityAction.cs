/*
 * Pushes or pulls the principal relative to the accessory target, which the accessory base has
 * already checked. The static routine works out the desired movement vector from the two
 * positions. It then posts one displace event carrying that vector, the speed and the triggers,
 * and the movement itself is applied by whoever handles the event.
 */
namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Entities;
	using Carbon.Core.Events;
	using Carbon.Core.Numerics.Q64;
	using Carbon.Simulation.Data;

	public class DisplaceEntityAction : AccessoryActionBase<DisplaceEntityActionProvider>
	{
		public DisplaceEntityAction(DisplaceEntityActionProvider actionProvider) : base(actionProvider, false) { }

		protected override ActionResult OnExecute(Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			return Excecute(	principal,
								accessory,
								mActionProvider.OffsetDistance,
								mActionProvider.Speed,
								mActionProvider.RelativeTo,
								mActionProvider.DisplacementType,
								mActionProvider.PullBehindCasterAllowed,
								mActionProvider.EventTriggers,
								dependencies.EntityProcess);
		}

		public static ActionResult Excecute(	Entity<Sim> entityToDisplace,
												Target<Sim> originOfDisplacement,
												Real offsetDistance,
												Real displacementSpeed,
												DisplacementRelativity relativeTo,
												DisplacementType displacementType,
												bool pullBehindCasterAllowed,
												EventTriggerCollection<DisplacementTriggerEventID, DisplacementSimEventTrigger> eventTriggers,
												EntityProcess<Sim, SimCreationPayload> entityProcess)
		{
			// Entities without a mover cannot be displaced; this counts as success so the action
			// chain continues.
			if (EntityExtensions.HasComponent<Sim, MovementStateComponent>(entityToDisplace, MovementStateComponent.ComponentID) == false)
			{
				return ActionResult.Success;
			}

			Vector2 targetPosition = originOfDisplacement.GetValidatedTargetPosition2();
			Vector2 entityToDisplacePosition = PositionComponent.GetPosition2(entityToDisplace);
			// Points from the origin toward the entity, so scaling it by a positive factor keeps
			// the entity on the same side of the origin.
			Vector2 displacement = entityToDisplacePosition - targetPosition;

			if(displacement.LongEnough() == false)
			{
				// A near-zero offset has no usable direction and would be a near-zero divisor
				// below. It is replaced by a tiny vector along x, which gives a fixed direction
				// and a nonzero length.
				displacement = new Vector2(Real.Epsilon1, Real.Zero);
			}

			Real currentDistance = displacement.Length;

			Vector2 desiredSimDisplacement;

			// Relative to the target, the entity moves to a distance from the origin; otherwise
			// offsetDistance is moved along the origin-to-entity line.
			if(relativeTo == DisplacementRelativity.Target)
			{
				if(!pullBehindCasterAllowed && displacementType == DisplacementType.Pull)
				{
					// A negative offset would flip the entity past the origin, so a pull that may
					// not go behind the caster is clamped to zero or more.
					offsetDistance = Real.Max(Real.Zero, offsetDistance);
				}

				// Example: a pull with offset 2 goes ahead at distance 5, but at distance 1.5 it
				// returns at once without posting anything.
				if ( (currentDistance <= offsetDistance && displacementType == DisplacementType.Pull) ||
					(currentDistance >= offsetDistance && displacementType == DisplacementType.Push) )
				{
					// Should be reached
					return ActionResult.Success;
				}

				// Example: origin (0,0), entity at (5,0) and offset 2 give target2 (2,0), so the
				// displacement is (-3,0).
				Vector2 target2 = targetPosition + (displacement * (offsetDistance / currentDistance));

				desiredSimDisplacement = target2 - entityToDisplacePosition;
			}
			else
			{
				if(!pullBehindCasterAllowed && displacementType == DisplacementType.Pull)
				{
					// Example: at distance 3 with offset 5, the pull is capped to 3 and moves the
					// entity exactly onto the origin.
					offsetDistance = Real.Min(currentDistance, offsetDistance);
				}

				// A pull negates the distance so the vector points back toward the origin, while a
				// push points away from it.
				Real targetDistance = displacementType == DisplacementType.Pull ? (-offsetDistance) : offsetDistance;

				Vector2 directonVector = displacement * (targetDistance / currentDistance);

				desiredSimDisplacement = directonVector;

			}

			entityProcess.Post(DisplaceEntityEvent.GetEvent(entityToDisplace, displacementSpeed, desiredSimDisplacement, eventTriggers));

			return ActionResult.Success;
		}
	}
}
