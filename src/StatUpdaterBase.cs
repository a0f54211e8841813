/*
 * Gives stat updaters a typed sample buffer. When the buffer provider is bound, it looks up the
 * buffer registered under this stat's ID and casts it to the sample type, and unbinding drops it.
 * ProduceSamples is sealed and only forwards to OnProduceSamples, which derived updaters
 * implement.
 */
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.NamedWaitHandle;
using Carbon.Core.Services;

namespace Carbon.Simulation
{
    /// <seealso href="Carbon.Simulation.Statistics.md"/>
    /// <typeparam name="TStatAttributes">A specialization (e.g derived type) of <see cref="StatAttributesBase"/></typeparam>
    public abstract class StatUpdaterBase<TStatAttributes, TStatSample> : StatUpdaterBase<TStatAttributes>, IUse<IGameStatsBufferProvider>
        where TStatAttributes : StatAttributesBase
    {
        protected StatBuffer<TStatSample> mBuffer;

        void IUse<IGameStatsBufferProvider>.Bind(IGameStatsBufferProvider service)
        {
            IStatBuffer buffer = service.GetBufferForStat(mAttributes.ID);
            // The explicit cast throws InvalidCastException if the registered buffer holds a
            // different sample type.
            mBuffer = (StatBuffer<TStatSample>)buffer;
        }

        void IUse<IGameStatsBufferProvider>.Unbind(IGameStatsBufferProvider service)
        {
            mBuffer = null;
        }

        protected StatUpdaterBase(TStatAttributes attributes)
            : base(attributes)
        { }

        protected abstract void OnProduceSamples();

        public sealed override void ProduceSamples()
        {
            OnProduceSamples();
        }
    }
}
