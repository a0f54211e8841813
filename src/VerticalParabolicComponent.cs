/*
 * Pooled simulation component that holds state for vertical parabolic motion: its attributes,
 * start and target positions, height progress and flags.
 */
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation {
	public sealed class VerticalParabolicComponent : PooledComponentBase<Sim,VerticalParabolicComponent> {
		public VerticalParabolicAttributes Attributes;
		public Vector3 InitialPosition = Vector3.Zero;
		public Vector3 TargetPosition = Vector3.Zero;
		public bool Initialized;
		public Real HeightProgress = Real.Zero;
		public bool IsArrivedHeight;
		/// <summary>
		/// Takes an instance from the pool and attaches the given attributes; all other fields keep
		/// their reset values.
		/// </summary>
		public static VerticalParabolicComponent Reserve(VerticalParabolicAttributes attributes)
		{
			var clone = Reserve();
			clone.Attributes = attributes;
			return clone;
		}
		/// <summary>Parameterless constructor required for pooling; not intended for use from code.</summary>
		[System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
		public VerticalParabolicComponent() {}

		/// <summary>
		/// Every field returns to its default so a reused component starts uninitialised, with no
		/// progress and no stale attributes.
		/// </summary>
		protected override void OnPoolObjectReleased()
		{
			Attributes = null;
			InitialPosition = Vector3.Zero;
			TargetPosition = Vector3.Zero;
			Initialized = false;
			HeightProgress = Real.Zero;
			IsArrivedHeight =  false;
		}
	}
}
