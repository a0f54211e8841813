/*
 * Interaction provider that denies commander control of every target: CommanderCanControl returns
 * false for whatever entity it is given.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
	public sealed class NullInteractionProvider<TEntity> : ICommanderInteractionProvider<TEntity> where TEntity : EntityType
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool CommanderCanControl(Core.Entities.Entity<TEntity> target)
		{
			return false;
		}
	}
}
