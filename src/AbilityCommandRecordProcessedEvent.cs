/*
 * Pooled external event that carries a list of caster entities. Each instance owns one collection,
 * created in its constructor. GetEvent appends the given casters to it and OnEventReleased clears
 * it, so the list is reused rather than reallocated.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.IO.Streams;

namespace Carbon.Simulation
{
#pragma warning disable 0612

    public sealed class AbilityCommandRecordProcessedEvent : ExternalEvent<AbilityCommandRecordProcessedEvent>
    {
        public Collection<Entity<Sim>> CasterEntities {get; private set;}
        
        static AbilityCommandRecordProcessedEvent() 
        {
            InitializePool(8);
        }

        /// <summary>
        /// Parameterless constructor required for pooling; not intended for use from code.
        /// </summary>
        [System.Obsolete("Parameterless constructor required for pooling; not intended for use from code.")]
        public AbilityCommandRecordProcessedEvent()
        {           
            CasterEntities = new Collection<Entity<Sim>>(50);
        }

        public override AbilityCommandRecordProcessedEvent Clone()
        {
            // Passing its own list copies the entries into the new instance's separate collection,
            // so the original and the clone do not share a list object.
            return GetEvent(CasterEntities);
        }

        public static AbilityCommandRecordProcessedEvent GetEvent(Collection<Entity<Sim>> casters)
        {
            AbilityCommandRecordProcessedEvent newEvent = Reserve();

            // AddRange appends, so the result depends on OnEventReleased having emptied the list;
            // for example, three casters given yield a list of three only when the reserved
            // instance was cleared first.
            newEvent.CasterEntities.AddRange(casters);
            
            return newEvent;
        }

        protected override void OnEventReleased()
        {
            CasterEntities.Clear();
        }
    }
}
