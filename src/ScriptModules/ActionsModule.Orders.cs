using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Delegates;

namespace Carbon.Simulation.ScriptModules
{
	/// <summary>
	/// The orders the actions module gives to units: get in range, move, attack, attack ground,
	/// attack-move and stop. Each runs its order kind's action on the unit; they wait for the
	/// movement part (move, get in range, stop) and the combat part (attack, attack ground,
	/// attack-move), whose providers and actions these are.
	/// </summary>
	public partial class ActionsModule
	{
		/// <summary>
		/// One stateless provider instance per order kind is shared by all modules; these are
		/// created once in the static constructor and are never replaced.
		/// </summary>
		private static readonly MoveActionProvider sMoveActionProviderInstance;
		private static readonly GetInRangeActionProvider sGetInRangeActionProviderInstance;
		private static readonly AttackActionProvider sAttackActionProviderInstance;
		private static readonly AttackGroundActionProvider sAttackGroundActionProviderInstance;
		private static readonly AttackMoveActionProvider sAttackMoveActionProviderInstance;
		private static readonly StopActionProvider sStopActionProviderInstance;

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void GetInRange(Entity<Sim> entityToGetInRange, Target<Sim> target)
		{
			if (!ValidateEntity(entityToGetInRange))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to run GetInRange on invalid entity {0}!", entityToGetInRange != null ? entityToGetInRange.ToString() : "NULL");
				return;
			}

			RunOrder(sGetInRangeActionProviderInstance, entityToGetInRange, target, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void Attack(Entity<Sim> entityToMove, Target<Sim> destination)
		{
			if (entityToMove == null)
			{
				return;
			}

			RunOrder(sAttackActionProviderInstance, entityToMove, destination, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void AttackGround(Entity<Sim> attackerEntity, Target<Sim> groundTarget)
		{
			if (attackerEntity == null)
			{
				return;
			}

			RunOrder(sAttackGroundActionProviderInstance, attackerEntity, groundTarget, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void Move(Entity<Sim> entityToMove, Target<Sim> destination)
		{
			if (entityToMove == null)
			{
				return;
			}

			RunOrder(sMoveActionProviderInstance, entityToMove, destination, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void WaitForMove(Entity<Sim> entityToMove, Target<Sim> destination, LuaClosure onTerminated)
		{
			if (entityToMove == null)
			{
				return;
			}

			// The order's thread tells onTerminated of its end once. When no move order started,
			// no callback is registered, so onTerminated is never invoked.
			bool orderThread = RunOrder(sMoveActionProviderInstance, entityToMove, destination, onTerminated);
		}


		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void AttackMove(Entity<Sim> entityToAttackMove, Target<Sim> destination)
		{
			if (entityToAttackMove == null)
			{
				Context.Log.WriteLine("[WG][TRIAGE TO DESIGN] Error trying to run AttackMove on an invalid entity");
				return;
			}

			RunOrder(sAttackMoveActionProviderInstance, entityToAttackMove, destination, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void WaitForAttackMove(Entity<Sim> entityToAttackMove, Target<Sim> destination, LuaClosure onTerminated)
		{
			if (entityToAttackMove == null)
			{
				Context.Log.WriteLine("[WG][TRIAGE TO DESIGN] Error trying to run AttackMove on an invalid entity");
				return;
			}

			bool orderThread = RunOrder(sAttackMoveActionProviderInstance, entityToAttackMove, destination, onTerminated);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void Stop(Entity<Sim> entityToStop)
		{
			if (!ValidateEntity(entityToStop))
			{
				Context.Log.WriteLineFormat("[WG] [TRIAGE TO DESIGN] Error trying to run StopAction on invalid entity {0}!", entityToStop != null ? entityToStop.ToString() : "NULL");
				return;
			}

			// These checks repeat the validation above; the only new condition is that the entity
			// takes orders.
			Debug.Assert(ValidateEntity(entityToStop));
			Debug.Assert(entityToStop.Components.Contains<AbilityOrdersComponent>());

			if (!ValidateEntity(entityToStop) || !entityToStop.Components.Contains<AbilityOrdersComponent>())
			{
				return;
			}

			RunOrder(sStopActionProviderInstance, entityToStop, Target<Sim>.None, null);
		}

		/// <summary>
		/// The order kind's action runs on the entity, for the entity's commander, with the target as
		/// its accessory, on a thread of the entity's action collection; onTerminated (if any) is
		/// told once when that thread ends. False when there is no entity to take the order.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool RunOrder(ActionProviderBase order, Entity<Sim> entity, Target<Sim> target, LuaClosure onTerminated)
		{
			if (!entity.IsValid)
			{
				return false;
			}

			ActionThreadDelegate onThreadTerminated = onTerminated != null ? mDelegates.GetDelegate<LuaEnqueActionThreadTerminatedDelegate>().Initialize(onTerminated, mLuaEnv).Execute : null;
			mEntityProcess.Post(EnqueueActionEvent.GetEvent(order.Action, entity, CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(entity), entity,
				ActionCollectionCompletionEventType.RemoveComponent, target, false, null, onThreadTerminated));
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static ActionsModule()
		{
			sMoveActionProviderInstance = new MoveActionProvider();
			sGetInRangeActionProviderInstance = new GetInRangeActionProvider();
			sAttackActionProviderInstance = new AttackActionProvider();
			sAttackGroundActionProviderInstance = new AttackGroundActionProvider();
			sAttackMoveActionProviderInstance = new AttackMoveActionProvider();
			sStopActionProviderInstance = new StopActionProvider();
		}
	}
}
