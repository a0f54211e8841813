/*
 * Pooled component that stores the last targeting request made on an entity: the request type and
 * the targeting state asked for. Release resets both fields to an idle request.
 */
namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;
	using Carbon.Core.Entities;
	using Carbon.Core.Pooling;
	using Carbon.Core.Profiling;

	/// <summary>
	/// Used to request changes to target candidates for a weapon
	/// </summary>
	public sealed class WeaponTargetingRequestComponent : PooledComponentBase<Sim, WeaponTargetingRequestComponent>
	{
		public TargetingRequestType RequestType;
		public TargetingStateBase RequestedCustomTargetingState;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static WeaponTargetingRequestComponent Reserve(TargetingRequestType initialRequestType, TargetingStateBase initialRequestedCustomTargetingState)
		{
			CarbonProfiler.BeginSample("WeaponTargetingRequestComponent.Reserve");

			// The pooled base Reserve returns a reused or new instance, which is then filled with
			// the request.
			var component = Reserve();

			component.RequestType = initialRequestType;
			component.RequestedCustomTargetingState = initialRequestedCustomTargetingState;

			CarbonProfiler.EndSample();

			return component;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnPoolObjectReleased()
		{
			CarbonProfiler.BeginSample("WeaponTargetingRequestComponent.OnPoolObjectReleased");

			// A reused component starts as an Idle request with no custom state until Reserve sets
			// new values.
			RequestType = TargetingRequestType.Idle;
			RequestedCustomTargetingState = null;

			CarbonProfiler.EndSample();
		}
	}
}
