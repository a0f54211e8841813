/*
 * Base for reporters: Initialize runs the overridable OnInitialize, and GetNewID hands out IDs
 * from one shared counter.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
	public abstract class ReporterBase
	{
		public const int kInvalidReportID = -1;

		protected static int sIDGenerator;

		static ReporterBase() {}
		
		[ MethodImpl( MethodImplOptions.NoInlining ) ] 
		internal void Initialize() => OnInitialize();

		[ MethodImpl( MethodImplOptions.NoInlining ) ] 
		protected virtual void OnInitialize() {}

		/// <summary>
		/// The interlocked increment is atomic, so concurrent callers get distinct IDs; the first
		/// is 1.
		/// </summary>
		[ MethodImpl( MethodImplOptions.NoInlining ) ] 
		protected static int GetNewID() => System.Threading.Interlocked.Increment( ref sIDGenerator );
	}
}
