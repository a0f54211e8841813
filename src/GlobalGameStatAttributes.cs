/*
 * Attribute data listing which game stats are tracked, split into sim-driven and pres-driven stat
 * references.
 */
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation
{
    [AttributeType(migratable: false)]
    public sealed class GlobalGameStatAttributes : ObjectBase
    {
        //--------------------------------------PROPERTIES--------------------------------------
        [PropertyMetadata(isRequired: true, keyName: "Sim Game Stats To Track", categoryName: "Stats", dataTipText: "Collection of sim-driven game stats to track")]
        public Reference<StatAttributesBase>[] SimStatsToTrack { get; set; }

        /// <summary>
        /// Marked required like the sim list; the two lists are kept separately and neither is
        /// derived from the other.
        /// </summary>
        [PropertyMetadata(isRequired: true, keyName: "Pres Game Stats To Track", categoryName: "Stats", dataTipText: "Collection of pres-driven game stats to track")]
        public Reference<StatAttributesBase>[] PresStatsToTrack { get; set; }
        
        //--------------------------------------CONSTRUCTORS--------------------------------------

        public GlobalGameStatAttributes()
        {
            // Both lists start as the shared empty array, so a fresh instance reads as empty
            // rather than null.
            SimStatsToTrack = Core.Collections.EmptyArray<Reference<StatAttributesBase>>.Empty;
            PresStatsToTrack = Core.Collections.EmptyArray<Reference<StatAttributesBase>>.Empty;
        }
    }
}
