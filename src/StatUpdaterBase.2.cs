/*
 * Holds the stats buffer provider injected through IUse and, when asked, writes the subclass's
 * samples into the buffer chosen by the stat attributes.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Utility.Profiler;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Core.Simulation;

namespace Carbon.Simulation
{
	public abstract partial class StatUpdaterBase<TStatAttributes, TStatSample> : StatUpdaterBase<TStatAttributes>, IUse<IGameStatsBufferProvider>
		where TStatAttributes : StatAttributesBase
	{
		#region Binding Part
		/// <summary>
		/// Set by Bind and reset to null by Unbind; ProduceSamples refuses to run while it is null.
		/// </summary>
		protected IGameStatsBufferProvider provider;

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<IGameStatsBufferProvider>.Bind(IGameStatsBufferProvider service)
		{
			this.provider = service;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IUse<IGameStatsBufferProvider>.Unbind(IGameStatsBufferProvider service)
		{
			this.provider = null;
		}
		#endregion

		#region Sample Production
		[MethodImpl(MethodImplOptions.NoInlining)]
		public sealed override void ProduceSamples()
		{
			if (provider == null)
			{
				debugLog.Error($"[StatUpdaterBase] Stat updater '{GetType()}' is not bound to a source (no buffers).");

				return;
			}

			// The buffer is resolved before samples are produced, and every sample from
			// ProduceSamplesInternal is created in this one buffer.
			ref var gameStatsBuffer = ref provider.GetGameStatsBuffer(attributes.gameStatsBufferType);

			var producedSamples = ProduceSamplesInternal();

			foreach (var sample in producedSamples)
			{
				gameStatsBuffer.Create(sample);
			}
		}
		#endregion
	}
}
