/*
 * Carries an AI commander entity and its faction id to callbacks such as TaskManagerProcessor's
 * handler, which gives the commander a task manager. GetEvent fills an instance from
 * RetrievalFunction, and OnEventReleased puts both values back to Invalid, so one object can serve
 * many raisings. Commander and CommanderEntity return the same entity, and Team reads that
 * entity's parent.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class AICommanderCreatedEvent : SynchronousEvent<AICommanderCreatedEvent>
    {
        public Entity<Sim> Entity { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// The commander, as the task processor reads it.
        /// </summary>
        public Entity<Sim> Commander => Entity;

        /// <summary>
        /// The commander and its team (its parent), as the harvesting reads them.
        /// </summary>
        public Entity<Sim> CommanderEntity => Entity;

        /// <summary>
        /// Nothing is stored here: every access reads Entity.Parent again, so it follows any change
        /// to the commander's parent between raising and handling.
        /// </summary>
        public Entity<Sim> Team => Entity.Parent;

        public Suid FactionID { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static AICommanderCreatedEvent GetEvent(Entity<Sim> entity, Suid faction)
        {
            AICommanderCreatedEvent ev = RetrievalFunction();
            ev.Entity = entity;
            ev.FactionID = faction;
            return ev;
        }

        #region AbstractEvent
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            this.Entity = Entity<Sim>.Invalid;
            this.FactionID = Suid.Invalid;
        }
        #endregion
    }
}
