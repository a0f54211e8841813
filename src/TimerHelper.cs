using Carbon.Core.DataStructures;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Core.Profiling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	/// <summary>
	/// Static per entity type, so each TEntity has its own timer pool, which must be initialized
	/// before any reserve.
	/// </summary>
	public static class TimerHelper<TEntity> where TEntity : EntityType
	{
		private static StackPool<Timer> sTimerPool;

		/// <summary>
		/// This method reserves a timer and put it in the timer component of an entity.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Timer ReserveAndRegisterTimer(Entity<TEntity> entity, TimerComponent<TEntity> timerComponent, TimerType type)
		{
			CarbonProfiler.BeginSample("TimerHelper<TEntity>.ReserveAndRegisterTimer");

			// The timer is stored on the component before it is returned, so the caller never
			// holds a timer the component lacks.
			var newTimer = ReserveTimer(type);
			timerComponent.Timers.Add(newTimer);

			CarbonProfiler.EndSample();

			return newTimer;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Timer GetTimer(Entity<TEntity> entity, TimerType timerType)
		{
			CarbonProfiler.BeginSample("TimerHelper<TEntity>.GetTimer");

			TimerComponent<TEntity> timerComponent;

			// Returns null when the entity has no timer component, rather than creating one.
			if (!entity.ComponentManager.TryGetComponent(out timerComponent))
			{
				CarbonProfiler.EndSample();
				return null;
			}

			var timer = timerComponent.Timers.Find(timerType);
			
			CarbonProfiler.EndSample();

			return timer;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TimerComponent<TEntity> GetOrAddTimerComponent(Entity<TEntity> entity)
		{
			CarbonProfiler.BeginSample("TimerHelper<TEntity>.GetOrAddTimerComponent");

			TimerComponent<TEntity> timerComponent;

			if(!entity.ComponentManager.TryGetComponent(out timerComponent))
			{
				// Created only on first use; later calls return the component already registered.
				timerComponent = TimerComponent<TEntity>.Reserve();
				entity.ComponentManager.RegisterComponent(timerComponent);
			}

			CarbonProfiler.EndSample();

			return timerComponent;
		}

		/// <summary>
		/// This method will initialize the Timer pool. It is mean to run at
		/// simulation process initialization, see timerProcessor. Must be pair up
		/// <see cref="ShutdownTimerPool"/> appropriately.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void InitializeTimerPool()
		{
			sTimerPool = new StackPool<Timer>(() => new Timer());
		}

		/// <summary>
		/// This method will shut down the timer pool. It is meant to run at
		/// simulation shut down, and must be paired up with
		/// <see cref="InitializeTimerPool"/> appropriately.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ShutdownTimerPool()
		{
			// Reserving after this point is only valid once InitializeTimerPool has run again.
			sTimerPool.Clear();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static Timer ReserveTimer(TimerType type)
		{
			CarbonProfiler.BeginSample("TimerHelper<TEntity>.ReserveTimer");

			var timer = sTimerPool.Reserve();
			// Pooled timers are reused, so Setup resets the state and sets the type on every
			// reserve; the timer starts inactive.
			timer.Setup(type);

			CarbonProfiler.EndSample();

			return timer;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ReleaseTimer(Timer timer)
		{
			CarbonProfiler.BeginSample("TimerHelper<TEntity>.ReleaseTimer");

			// The caller must also remove the timer from its component; this only returns it to
			// the pool.
			sTimerPool.Return(timer);

			CarbonProfiler.EndSample();
		}
	}
}
