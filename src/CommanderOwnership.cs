/*
 * Records which commander entity owns the entity that carries this pooled component. Reserve takes
 * an instance and sets its commander, and releasing it clears that reference, so a reused instance
 * starts with no owner.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// The player data component keeps track of the player ownership of a particular entity.
    /// </summary>
    public sealed class CommanderOwnership<TEntity> : PooledComponentBase<TEntity, CommanderOwnership<TEntity>>
        where TEntity : EntityType
    {
        public Entity<TEntity>  CommanderEntity
        {
            get
            {
                return mCommander;
            }

            set
            {
                mCommander = value;
            }
        }


        Entity<TEntity>             mCommander;

        [MethodImpl( MethodImplOptions.NoInlining )]
        public static CommanderOwnership<TEntity> Reserve( Entity<TEntity> commander )
        {
            CommanderOwnership<TEntity>     commanderOwnership =   Reserve();
            // The commander may be any value, null included; CommanderEntity can still replace it
            // later through its setter.
            commanderOwnership.mCommander =     commander;

            return commanderOwnership;
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        protected override void OnPoolObjectReleased()
        {
            // Cleared on release so a reused instance does not keep the previous owner's
            // commander.
            mCommander =   null;
        }
    }
}
