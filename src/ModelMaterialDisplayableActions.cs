/*
 * Three event-only actions that change how the principal's model is drawn. One clears any material
 * override, one sets an override from the provider's material, and one sets materials chosen by
 * diplomacy state. Each builds its event in GetEvent, and the event base posts it and reports
 * Success.
 */
namespace Carbon.Simulation
{
	using Carbon.Core;
	using Carbon.Core.Entities;
	using Carbon.Simulation.Data;

	public sealed class ClearModelMaterialOverrideAction : EventActionBase<ClearModelMaterialOverrideEvent, ClearModelMaterialOverrideActionProvider>
	{
		public ClearModelMaterialOverrideAction(ClearModelMaterialOverrideActionProvider actionProvider) : base(actionProvider) { }

		protected override ClearModelMaterialOverrideEvent GetEvent(Entity<Sim> principal, ActionThread thread) =>
			ClearModelMaterialOverrideEvent.GetEvent(principal);
	}

	public sealed class SetModelMaterialOverrideAction : EventActionBase<SetModelMaterialOverrideEvent, SetModelMaterialOverrideActionProvider>
	{
		public SetModelMaterialOverrideAction(SetModelMaterialOverrideActionProvider actionProvider) : base(actionProvider) { }

		protected override SetModelMaterialOverrideEvent GetEvent(Entity<Sim> principal, ActionThread thread) =>
			SetModelMaterialOverrideEvent.GetEvent(principal, mActionProvider.Material);
	}

	/// <summary>
	/// Passes the provider's whole material set, so the choice for each diplomacy state is made by
	/// whoever handles the event.
	/// </summary>
	public sealed class SetModelMaterialByDiplomacyStateAction : EventActionBase<SetModelMaterialByDiplomacyStateEvent, SetModelMaterialByDiplomacyStateActionProvider>
	{
		public SetModelMaterialByDiplomacyStateAction(SetModelMaterialByDiplomacyStateActionProvider actionProvider) : base(actionProvider) { }

		protected override SetModelMaterialByDiplomacyStateEvent GetEvent(Entity<Sim> principal, ActionThread thread) =>
			SetModelMaterialByDiplomacyStateEvent.GetEvent(principal, mActionProvider.Materials);
	}
}
