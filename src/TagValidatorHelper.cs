namespace Carbon.Simulation
{
	using System.Runtime.CompilerServices;

	using Carbon.Attributes;
	using Carbon.Simulation.Data;

	/// <summary>
	/// Tag helpers shared by the tag validators.
	/// </summary>
	public static class TagValidatorHelper
	{
		[MethodImpl( MethodImplOptions.NoInlining )]
		public static int CountOccurrences( Reference<Tag>[] collection , Tag tag )
		{
			int c = 0;

			foreach ( var reference in collection )
			{
				if ( reference == tag )
				{
					++c;
				}
			}

			return c;
		}
	}
}
