/*
 * Adds a typed sample buffer to a stat state. The constructor casts the IStatBuffer it receives,
 * so the buffer passed in must be a StatBuffer of TStatSample.
 */
using Carbon.Core;

namespace Carbon.Simulation
{
	public abstract class StatStateBase<TStatAttributes, TStatSample> : StatStateBase<TStatAttributes>
	where TStatAttributes : StatAttributesBase
	{
		protected StatBuffer<TStatSample> mBuffer;
		
		protected StatStateBase(TStatAttributes attributes, IStatBuffer buffer) : base(attributes)
		{
			mBuffer = (StatBuffer<TStatSample>)buffer;
		}
	}
}
