/*
 * Gives each harvest state subclass one shared instance, held in a static field and built with its
 * parameterless constructor.
 */
namespace Carbon.Simulation
{
	public abstract class SingletonHarvestStateBase<THarvestState> : HarvestStateBase
		where THarvestState : SingletonHarvestStateBase<THarvestState>, new()
	{
		protected SingletonHarvestStateBase() { }

		public static THarvestState Instance = new THarvestState();
	}
}
