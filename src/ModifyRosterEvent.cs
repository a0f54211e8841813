/*
 * Carries a roster change for a commander as a pooled external event: GetEvent and Clone take a
 * pooled or new instance and fill all three properties, and release clears the references.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ModifyRosterEvent : ExternalEvent<ModifyRosterEvent>
    {
        public Entity<Sim> Commander { get; private set; }
        public Collection<RosterItemAttributes> Roster { get; private set; }
        public ModifyRosterOperation Operation { get; private set; }

        public static ModifyRosterEvent GetEvent(
            Entity<Sim> commander,
            Collection<RosterItemAttributes> roster,
            ModifyRosterOperation operation
        )
        {
            // Every property is assigned here, so nothing left from an earlier use of a pooled
            // instance shows through.
            ModifyRosterEvent instance = ExternalEvent<ModifyRosterEvent>.GetPooledOrNew();
            instance.Commander = commander;
            instance.Roster = roster;
            instance.Operation = operation;
            return instance;
        }

        public override ModifyRosterEvent Clone()
        {
            ModifyRosterEvent instance = ExternalEvent<ModifyRosterEvent>.GetPooledOrNew();
            instance.Commander = Commander;
            instance.Roster = Roster;
            instance.Operation = Operation;
            return instance;
        }

        /// <summary>
        /// Clears Commander and Roster so an instance returned to the pool no longer refers to
        /// them.
        /// </summary>
        protected override void OnEventReleased()
        {
            Commander = null;
            Roster = null;
        }
    }
}
