/*
 * Generic external event carrying a caster entity and its new target; both have private setters,
 * so code outside the class can read them but cannot assign them.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
	public sealed class CasterFaceTargetEvent<TEntity> : ExternalEvent<CasterFaceTargetEvent<TEntity>> where TEntity : EntityType
	{
		public Entity<TEntity> CasterEntity
		{
			get
			{
				return this.mCasterEntity;
			}
			private set
			{
				this.mCasterEntity = value;
			}
		}
		
		public Target<TEntity> NewTarget
		{
			get
			{
				return this.mNewTarget;
			}
			private set
			{
				this.mNewTarget = value;
			}
		}
		
		private Entity<TEntity> mCasterEntity;
		
		private Target<TEntity> mNewTarget;
	}
}
