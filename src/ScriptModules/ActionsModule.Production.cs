using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Simulation.Data;
using Carbon.Scripting.Lua;

namespace Carbon.Simulation.ScriptModules
{
	/// <summary>
	/// What the actions module asks of producers: their rally point and an entity to produce. They
	/// wait for the production part, whose producer component this is.
	/// </summary>
	public partial class ActionsModule
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void CancelRallyPoint(Entity<Sim> productionOwner)
		{
			// There is no entity or component check. The producer's rally point is cleared and the
			// change published as an event.
			ProductionComponent cancelRallyPointOrder = productionOwner.Components.Get<ProductionComponent>();
			cancelRallyPointOrder.RallyPoint = Target<Sim>.None;
			mEntityProcess.Post(AssignRallyPointEvent.GetEvent(productionOwner, Target<Sim>.None));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void SetRallyPoint(Entity<Sim> productionOwner, Target<Sim> destination)
		{
			// Invalid destinations are ignored silently, with no log entry.
			if (destination == null || !destination.TargetIsValid)
			{
				return;
			}

			ProductionComponent rallyPointOrder = productionOwner.Components.Get<ProductionComponent>();
			rallyPointOrder.RallyPoint = destination;
			mEntityProcess.Post(AssignRallyPointEvent.GetEvent(productionOwner, destination));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		[LuaExport]
		public void ProduceEntity(Entity<Sim> productionOwner, Entity<Sim> payerEntity, EntityBlueprint blueprintToProduce, int amountToProduce)
		{
			if (productionOwner == null)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Trying to produce from invalid entity!");
				return;
			}

			if (!productionOwner.Components.Contains<ProductionComponent>())
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Trying to produce from invalid entity!");
				return;
			}

			ProductionComponent productionComponent = productionOwner.Components.Get<ProductionComponent>();

			if (payerEntity == null)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Trying to produce but the payer does not exist");
				return;
			}

			// The supplied payer is replaced by its commander (a commander pays for itself), so
			// production is charged to that entity's stores.
			payerEntity = payerEntity.HasComponent<Commander<Sim>>() ? payerEntity : CommanderOwnershipHelper<Sim>.GetCommanderEntityForEntity(payerEntity);

			if (payerEntity == null)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Trying to produce but the payer does not exist");
				return;
			}

			// Only zero is rejected; negative amounts are passed through to the producer.
			if (amountToProduce == 0)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Trying to produce but amount was sent as 0, no production");
				return;
			}

			if (blueprintToProduce == null)
			{
				Context.Log.WriteLine("[WG] [TRIAGE TO DESIGN] Trying to produce but valid entity blueprint was sent: BIOMOD, its data is barnacled!");
				return;
			}

			ProduceEntityAction.Execute(productionOwner, payerEntity, mEntityProcess, blueprintToProduce, amountToProduce, null);
		}
	}
}
