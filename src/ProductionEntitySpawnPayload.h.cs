/*
 * Holds a produced entity, its producer, its blueprint and deploy action, and a wait timer. Tick
 * adds elapsed time and reports whether the wait is over; Reset clears every field for reuse.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation {
	public sealed class ProductionEntitySpawnPayload {
		public Entity<Sim> ProducedEntity;
		public Entity<Sim> Producer;
		public EntityBlueprint Blueprint;
		public ActionProviderBase DeployAction;

		public Real WaitingTime;
		public Real ElapsedTime;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Reset() {
			ProducedEntity = Entity<Sim>.None;
			Producer = Entity<Sim>.None;
			Blueprint = null;
			DeployAction = null;
			WaitingTime = Real.Zero;
			ElapsedTime = Real.Zero;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Tick(Real deltaTime) {
			ElapsedTime += deltaTime;
			// Example: with WaitingTime 2 and steps of 0.5, the fourth call and every later one
			// return true; with WaitingTime 0, the first call does.
			return ElapsedTime >= WaitingTime;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int GetChecksum() {
			var result = new HashCode();
			result.Append(ProducedEntity.GetChecksum());
			result.Append(Producer.GetChecksum());
			// A missing blueprint or deploy action adds 0.
			result.Append(Blueprint != null ? Blueprint.GetChecksum() : 0);
			result.Append(DeployAction != null ? DeployAction.GetChecksum() : 0);
			result.Append(WaitingTime.GetChecksum());
			result.Append(ElapsedTime.GetChecksum());
			return result;
		}

	}
}
