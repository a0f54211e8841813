/*
 * Applies an area-of-effect hit: it searches for targets inside a circle, ring, rectangle or cone
 * around an impact point and runs the AOE provider's sub-actions on each target found. OnExecute
 * passes the accessory's position and orientation to the static Execute. Execute runs the target
 * search, then computes a distance falloff and a hit direction for each target. It either
 * schedules missile-style sub-actions or executes the others immediately. One set of dependencies
 * (profiler, debug drawing, map) is threaded through these calls, the hit-type query scans the
 * same sub-action list, and the drawing helpers only sketch the shape.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Map;
using Carbon.Core.Numerics;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Utility;
using Carbon.Core.Utility.Logging;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public sealed partial class AreaOfEffectAction : AccessoryActionBase<AreaOfEffectActionProvider>, IHitEventTrigger
	{
		#region Action Execution
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override ActionResult OnExecute(Entity<Sim> principal, Target<Sim> accessory, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
		{
			// Uses the accessory target's position and orientation as the impact point and AOE
			// direction with an efficiency of one, so in the missile branch only the distance
			// falloff scales efficiency.
			return Execute(data.executingCommander, principal, accessory.position, accessory.orientation, Real.One, data.actionExecutedByAOE.attributes.areaOfEffectAttributes, data.actionExecutedByAOE.provider, this.gameSimulation.entityTable.entityProcess, this.profiler, this.infoServices.debugDraw, this.rtsGameMap);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static ActionResult Execute(Entity<Sim> executingCommander, Entity<Sim> sourceEntity, Vector2 impactPosition, Orientation2 aoeDirection, Real efficiencyScalar, AreaOfEffectAttributes aoeAttributes, ActionProviderBase actionExecutedByAOE, EntityProcess<Sim, SimCreationPayload> entityProcess, ScopeBasedProfiler<SimProfilerCategory> profiler, DebugDraw debugDraw, RTSGameMap rtsGameMap)
		{
			// Because DrawDebugAOE is marked Conditional, this call and its argument evaluation
			// are removed unless FEATURE_DEBUG_SHAPE_GUI is defined.
			DrawDebugAOE(debugDraw, rtsGameMap, impactPosition, aoeDirection, aoeAttributes);

			// Events
			ActionResult result = ActionResult.Success();

			// An invalid commander is only logged; execution continues and the commander is still
			// passed to the target search and to missile states.
			if (executingCommander == Entity<Sim>.Invalid)
			{
				debugLog.Error($"[AreaOfEffectAction] {nameof(Execute)}: Invalid commander");
			}

			var targetSearchDependencies = new ActionDependencies
			{
				profiler = profiler,
				debugDraw = debugDraw,
				rtsGameMap = rtsGameMap
			};

			profiler.Start(SimProfilerCategory.FindAOETargets); // Determine affected targets
			FindTargetsInAOE findTargetsInAOE = new FindTargetsInAOE(impactPosition, aoeDirection, aoeAttributes, executingCommander, null, targetSearchDependencies);
			// The search must finish here before the loop below reads its results through
			// GetTargetsFound and GetTarget.
			findTargetsInAOE.FindTargets(targetSearchDependencies);
			profiler.Stop(SimProfilerCategory.FindAOETargets);

			profiler.Start(SimProfilerCategory.ProcessAOETargets);
			// Process targets
			int affectedTargetNum = findTargetsInAOE.GetTargetsFound().Length;
			// Each found target is handled on its own; with no targets the method goes straight to
			// stopping the profiler and returning success.
			for (int targetIndex = 0; targetIndex < affectedTargetNum; targetIndex++)
			{
				Target<Sim> aoeTarget = findTargetsInAOE.GetTarget(targetIndex);

				// Invalid entries are logged and skipped so the by-reference lookup below never
				// runs on them.
				if (aoeTarget.entity == Entity<Sim>.Invalid)
				{
					debugLog.Error($"[AreaOfEffectAction] {nameof(Execute)}: Invalid entity in target {targetIndex}");
					continue;
				}

				// The reference lets the hit bookkeeping below write directly into the target's
				// sim record.
				ref Sim aoeEntity = ref aoeTarget.entity.unstableLookupRef;

				// Calculate falloff scalar based on distance
				Real falloffScalar = GetFalloffScalar(impactPosition, aoeAttributes, aoeTarget.position);

				// Process AOE hit
				aoeEntity.timeSinceLastHit = Real.Zero;
				// The hit direction becomes an orientation stored on the target, together with a
				// rotation timer of one and a reset time-since-hit.
				Vector3 hitDirection = GetHitDirection(impactPosition, aoeTarget.position, sourceEntity);
				Orientation3 hitOrientation = Orientation3.LookAt(hitDirection);
				aoeEntity.hitRotationTimer = Real.One;
				aoeEntity.currentHitOrientation = hitOrientation;

				// Every sub-action of the provider runs on every valid target, so N targets and M
				// sub-actions mean N*M state container allocations.
				for (int i = 0; i < actionExecutedByAOE.actions.Length; i++)
				{
					var action = actionExecutedByAOE.actions[i];
					action.prewarmFrames = 0; // Don't need warmup
					var actionStateContainer = entityProcess.AllocateActionStateContainer(action.behaviour.actionDefinition.ClassName);
					// A fresh dependency bundle is built for each sub-action because it is passed
					// by ref to the scheduling and execute calls.
					var dependencies = new ActionDependencies
					{
						profiler = profiler,
						debugDraw = debugDraw,
						rtsGameMap = rtsGameMap
					};

					switch (action.attributes.actionType)
					{
						case ActionAttributes.ActionType.Missile:
						case ActionAttributes.ActionType.Projectile:
							// Missile and Projectile sub-actions share MissileAction.State, so the
							// container allocated by class name is cast to it.
							MissileAction.State missileState = (MissileAction.State) actionStateContainer;
							missileState.missileData.commandingSim = executingCommander;
							missileState.missileData.sourceEntity = sourceEntity;
							missileState.missileData.source = impactPosition;
							// Example: a falloff of 0.6 and an efficiencyScalar of 1 give the
							// missile 0.6 efficiency; falloffScalar is applied only in this
							// branch.
							missileState.missileData.efficiencyScalar = falloffScalar * efficiencyScalar;
							missileState.accessoryTarget = aoeTarget;
							// Offset from idActionIndex by one plus the sub-action index, so each
							// sub-action of the same AOE gets its own action index on the source
							// entity.
							missileState.entityActionIndex = Entity<Sim>.idActionIndex + 1 + i;

							// The missile is scheduled on the source entity, keyed by the
							// provider's hash code, rather than run here, so its effect arrives
							// later through the entity process.
							entityProcess.ScheduleAccessoryAction(action.provider.GetHashCode(), sourceEntity, missileState, ref dependencies);

							break;
						case ActionAttributes.ActionType.Damage:
						case ActionAttributes.ActionType.Teleport:
						case ActionAttributes.ActionType.SpawnProp:
							// The context takes the AOE provider's own actionTickTime, not the
							// sub-action's.
							ActionContext action_context = new ActionContext(actionExecutedByAOE.provider.attributes.actionTickTime);
							// These action types run immediately, with the source entity as
							// principal and the AOE target as accessory.
							action.behaviour.actionDefinition.Execute(actionStateContainer, sourceEntity, aoeTarget, ref action_context, ref dependencies);

							break;
						default:
							debugLog.Error($"[AreaOfEffectAction] Unknown ActionType '{action.attributes.actionType}' executed by AOE action, use accessory actions instead, or extend this function.");

							break;
					}
				}
			}
			profiler.Stop(SimProfilerCategory.ProcessAOETargets);

			// result is never reassigned, so Execute reports success even when the commander or
			// some targets were invalid.
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Orientation2 GetAOEDirection(Vector2 impactPosition, IActionTriggerContext actionTriggerContext)
		{
			// Zero stays in place for radial triggers, where direction does not matter.
			Orientation2 aoeDirection = Orientation2.Zero;

			// For accessory actions the emitter is the accessory owner, so its facing becomes the
			// AOE direction.
			if (!actionTriggerContext.isFuselage) // Accessory action
			{
				ref Sim entity = ref actionTriggerContext.accessoryOwner.unstableLookupRef;
				aoeDirection = entity.orientation.ToOrientation2(); // Get orientation of aoe emitter
			}
			else // Missile action
			{
				// For missile actions only the Accessory trigger source uses the commander's
				// facing; every other source leaves Zero.
				ref Sim entity = ref actionTriggerContext.executingCommander.unstableLookupRef;

				switch (actionTriggerContext.triggerSource)
				{
					case ActionTriggerSource.Accessory:
						aoeDirection = entity.orientation.ToOrientation2();

						break;
					// Direction does not matter, its just radial (it spawns on explosion)
					case ActionTriggerSource.Fuselage:
					case ActionTriggerSource.Destroyed:
					case ActionTriggerSource.Depleted:
					case ActionTriggerSource.Unknown:
					default:
						break;
				}
			}

			return aoeDirection;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Real GetFalloffScalar(Vector2 targetPosition, AreaOfEffectAttributes areaOfEffectAttributes, Vector2 falloffOrigin)
		{
			// Without falloff, every target receives full strength.
			Real falloffScalar = Real.One;
			if (areaOfEffectAttributes.falloff)
			{
				// Despite its name, this holds the distance between the impact point and the
				// target.
				Real falloffRadius = Vector2.Distance(falloffOrigin, targetPosition);
				// Linear falloff clamped to [0,1]: with falloffRadius 10, a target 4 away gets 1 -
				// 0.4 = 0.6, and one 12 away clamps to 0.
				falloffScalar = Real.One - Math.Clamp(falloffRadius / areaOfEffectAttributes.falloffRadius, Real.Zero, Real.One);
			}

			return falloffScalar;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Vector3 GetHitDirection(Vector2 aoePosition, Vector2 targetPosition, Entity<Sim> sourceEntity)
		{
			Vector2 a = targetPosition - aoePosition;
			Vector3 hitDirection;
			// Targets closer than one unit to the impact have no usable horizontal direction, so
			// they are hit straight up along the Y axis.
			if (a.Length < Real.One)
			{
				hitDirection = PrecisionAIUnit.UV_AXIS_Y;
			}
			else
			{
				switch (sourceEntity.unstableLookupRef.attributes.shellPhysicsType)
				{
					case Vehicle.ShellPhysicsType.Ballistic:
						// Ballistic shells blend the normalized outward direction halfway with the
						// up axis, so the hit arrives between flat and vertical.
						hitDirection = Vector3.Lerp(a / a.Length, PrecisionAIUnit.UV_AXIS_Y, Real.Half, Real.MaxValue);

						break;
					case Vehicle.ShellPhysicsType.AntiTank:
						// Anti-tank hits push purely outward along the ground direction.
						hitDirection = a / a.Length;

						break;
					default:
						// Any other shell physics type is treated like a hit from directly above.
						hitDirection = PrecisionAIUnit.UV_AXIS_Y;

						break;
				}
			}

			return hitDirection;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		HitEvent.HitType IHitEventTrigger.GetHitType() => GetHitTypeForAOE(data.actionExecutedByAOE.provider);

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static HitEvent.HitType GetHitTypeForAOE(ActionProviderBase actionExecutedByAOE)
		{
			// Every case returns, so only the first sub-action decides the result; an empty list
			// falls through to Other.
			foreach (ActionProvider action in actionExecutedByAOE.actions)
			{
				switch (action.attributes.actionType)
				{
					case ActionAttributes.ActionType.Missile:
					case ActionAttributes.ActionType.Projectile:
					case ActionAttributes.ActionType.Teleport:
					case ActionAttributes.ActionType.SpawnProp:
						return HitEvent.HitType.Other;
					case ActionAttributes.ActionType.Damage:
						// actions[0] is the element being inspected, because the loop never gets
						// past its first iteration.
						ModifyVitalsActionProvider damageActionProvider = (ModifyVitalsActionProvider) actionExecutedByAOE.actions[0];

						switch (damageActionProvider.attributes.operation)
						{
							// Adding to vitals counts as a repair; subtraction and any other
							// operator count as a critical hit.
							case VitalsOperator.Add:
								return HitEvent.HitType.Repair;
							case VitalsOperator.Subtract:
							default:
								return HitEvent.HitType.Critical;
						}
					default:
						debugLog.Error($"[AreaOfEffectAction] Unknown ActionType '{actionExecutedByAOE.attributes.actionType}' executed by AOE action, use accessory actions instead, or extend this function.");

						return HitEvent.HitType.Other;
				}
			}

			return HitEvent.HitType.Other;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_DEBUG_SHAPE_GUI")]
		private static void DrawDebugAOE(DebugDraw debugDraw, RTSGameMap rtsGameMap, Vector2 impactPosition, Orientation2 aoeDirection, AreaOfEffectAttributes aoeAttributes)
		{
			// Shapes are drawn at the 3D map position of the 2D impact point.
			Vector3 impactPosition3D = rtsGameMap.GetPosition3D(impactPosition);

			switch (aoeAttributes.type)
			{
				case AreaOfEffectAttributes.Type.Circle:
					DrawAOECircle(debugDraw, impactPosition3D, aoeAttributes.areaCircleAttributes);

					break;
				case AreaOfEffectAttributes.Type.Ring:
					// A ring is shown as its outer and inner circles.
					DrawAOERing(debugDraw, impactPosition3D, aoeAttributes.areaRingAttributes);

					break;
				case AreaOfEffectAttributes.Type.Rect:
					DrawAOERect(debugDraw, impactPosition3D, aoeDirection, aoeAttributes.areaRectAttributes);

					break;
				case AreaOfEffectAttributes.Type.Cone:
					DrawAOECone(debugDraw, impactPosition3D, aoeDirection, aoeAttributes.areaConeAttributes);

					break;
				default:
					debugLog.Error($"[AreaOfEffectAction] Unknown type in AreaAttributes inside DebugDrawAOE: {aoeAttributes.type}");

					break;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_DEBUG_SHAPE_GUI")]
		private static void DrawAOECircle(DebugDraw debugDraw, Vector3 impactPosition, AreaCircleAttributes areaCircleAttributes)
		{
			debugDraw.DrawCircleXZ(impactPosition, Orientation3.Identity, areaCircleAttributes.radius, debugDraw.Colors.Green);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_DEBUG_SHAPE_GUI")]
		private static void DrawAOERing(DebugDraw debugDraw, Vector3 impactPosition, AreaRingAttributes areaRingAttributes)
		{
			debugDraw.DrawCircleXZ(impactPosition, Orientation3.Identity, areaRingAttributes.radius, debugDraw.Colors.Green);
			debugDraw.DrawCircleXZ(impactPosition, Orientation3.Identity, areaRingAttributes.innerRadius, debugDraw.Colors.Green);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_DEBUG_SHAPE_GUI")]
		private static void DrawAOERect(DebugDraw debugDraw, Vector3 impactPosition, Orientation2 aoeDirection, AreaRectAttributes areaRectAttributes)
		{
			// Halved so the rectangle is centred on the impact point; width 4 and length 10 give
			// corners at x ±2, z ±5 before rotation.
			Real width = areaRectAttributes.width / Real.Two;
			Real length = areaRectAttributes.length / Real.Two;
			Orientation3 orientation3 = aoeDirection.ToOrientation3();
			Vector3 a = orientation3 * new Vector3(width, Real.Zero, length);
			Vector3 b = orientation3 * new Vector3(-width, Real.Zero, length);
			Vector3 c = orientation3 * new Vector3(-width, Real.Zero, -length);
			Vector3 d = orientation3 * new Vector3(width, Real.Zero, -length);

			// Corners a, b, c and d go around the rectangle in order, so these four lines close
			// its outline.
			debugDraw.DrawLine(impactPosition + a, impactPosition + b, debugDraw.Colors.Green);
			debugDraw.DrawLine(impactPosition + b, impactPosition + c, debugDraw.Colors.Green);
			debugDraw.DrawLine(impactPosition + c, impactPosition + d, debugDraw.Colors.Green);
			debugDraw.DrawLine(impactPosition + d, impactPosition + a, debugDraw.Colors.Green);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[Conditional("FEATURE_DEBUG_SHAPE_GUI")]
		private static void DrawAOECone(DebugDraw debugDraw, Vector3 impactPosition, Orientation2 aoeDirection, AreaConeAttributes areaConeAttributes)
		{
			// Half the cone angle lies on each side of the facing; for half-angle h and length L
			// the edges end at (∓L·sin h, 0, L·cos h) before rotation.
			Real angle = areaConeAttributes.angle / Real.Two;
			// Rotates the cone around the Y axis by the AOE direction in radians.
			Orientation3 orientation3 = Orientation3.AxisAngle(PrecisionAIUnit.UV_AXIS_Y, aoeDirection.ToRadians());
			Vector3 a = orientation3 * new Vector3(Math.Sin(-angle) * areaConeAttributes.length, Real.Zero, Math.Cos(-angle) * areaConeAttributes.length);
			Vector3 b = orientation3 * new Vector3(Math.Sin(angle) * areaConeAttributes.length, Real.Zero, Math.Cos(angle) * areaConeAttributes.length);

			debugDraw.DrawLine(impactPosition, impactPosition + a, debugDraw.Colors.Green);
			// Only the two edge lines are drawn; no arc is drawn between them.
			debugDraw.DrawLine(impactPosition, impactPosition + b, debugDraw.Colors.Green);
		}
		#endregion
	}
}
