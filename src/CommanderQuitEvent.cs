using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Pooling;
using JetBrains.Annotations;

namespace Carbon.Simulation
{
    /// <summary>
    /// Event that indicates a commander has quit the match.
    /// </summary>
    public class CommanderQuitEvent<TEntity> : ExternalEvent<CommanderQuitEvent<TEntity>> where TEntity : EntityType
    {
        #region Extended Pool Methods

        /// <inheritdoc />
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override CommanderQuitEvent<TEntity> Clone()
        {
            // The clone refers to the same commander entity.
            return GetEvent(QuittingCommander);
        }

        #endregion // Extended Pool Methods

        /// <summary>
        /// The commander entity that is quitting this match.
        /// </summary>
        [NotNull]
        public Entity<TEntity> QuittingCommander { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        #region Static Methods

        /// <summary>
        /// Gets an event that represents a commander quitting the match.
        /// </summary>
        /// <param name="commander">The commander entity that is quitting the match.</param>
        /// <returns>An event that represents a commander quitting the match.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CommanderQuitEvent<TEntity> GetEvent(Entity<TEntity> commander)
        {
            CommanderQuitEvent<TEntity> theEvent = GetEvent();
            // Marked NotNull but not checked here; a caller can still pass null.
            theEvent.QuittingCommander = commander;

            return theEvent;
        }

        #endregion // Static Methods

        #region Event Handling Methods

        /// <summary>
        /// Called when the event is released.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Cleared on release, which breaks the NotNull claim only while the event sits in the
            // pool.
            QuittingCommander = null;
        }

        #endregion // Event Handling Methods
    } // CommanderQuitEvent
} // Carbon.Simulation
