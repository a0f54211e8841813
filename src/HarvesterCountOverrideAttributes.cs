/*
 * Attribute data giving an extra count for a worker together with the tech references that count
 * requires.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    [AttributeType(migratable: false)]
    public class HarvesterCountOverrideAttributes : ObjectBase
    {
        [PropertyMetadata(isRequired: true, keyName: "Additional Number", categoryName: "Data", dataTipText: "The number for the worker to increase efficiency")]
        public Real AdditionalCount { get; set; }

        [PropertyMetadata(isRequired: true, keyName: "Required Tech", categoryName: "Requirements - Availability - Tech", dataTipText: "Tech that is required to trigger the additional count")]
        public Reference<TechAttributes>[] RequiredTech { get; set; }

        public HarvesterCountOverrideAttributes()
        {
            // Defaults are zero and an empty tech array, so a fresh instance reads as no extra
            // count and no required tech rather than null.
            AdditionalCount = Real.Zero;
            RequiredTech = Core.Collections.EmptyArray<Reference<TechAttributes>>.Empty;
        }
    }
}
