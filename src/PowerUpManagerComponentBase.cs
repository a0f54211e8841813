/*
 * Base for pooled power-up manager components that holds the manager's attributes; derived
 * components create instances through Reserve, and the pool clears Attributes on release.
 */
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
	public abstract class PowerUpManagerComponentBase<TEntity, TComponent> : 
		PooledComponentBase<TEntity, TComponent> where
			TEntity : EntityType where
			TComponent : PowerUpManagerComponentBase<TEntity, TComponent>, new()
	{
		public PowerUpManagerAttributes Attributes;

		/// <summary>
		/// The pool builds instances through this constructor, as TComponent's new() constraint
		/// requires; the Obsolete mark warns direct callers.
		/// </summary>
		[System.Obsolete( "Parameterless constructor required for pooling; not intended for use from code." )]
		public PowerUpManagerComponentBase() {}

		protected static TComponent Reserve( PowerUpManagerAttributes attributes )
		{
			var component = PooledComponentBase<TEntity, TComponent>.Reserve();
				component.Attributes = attributes;

			return component;
		}


		protected override void OnPoolObjectReleased()
		{
			Attributes = null;
		}
	}
}
