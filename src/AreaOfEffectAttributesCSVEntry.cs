using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline.Attributes;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{

	/// <summary>
	/// CSV row for an area of effect, holding the row of whichever area shape it uses.
	/// </summary>
	public struct AreaOfEffectAttributesCSVEntry : IAttributeCSVEntry<AreaOfEffectAttributes>, IAttributeCSVEntry
	{
		public static readonly AreaOfEffectAttributesCSVEntry kDefault;
		/// <summary>
		/// Typed as the interface so any shape entry fits; its columns depend on the concrete
		/// shape.
		/// </summary>
		public IAttributeCSVEntry<AreaBase> Area;
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetCSVHeader()
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ToCSVString()
		{
			throw null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static AreaOfEffectAttributesCSVEntry()
		{
			throw null;
		}
	}
}
