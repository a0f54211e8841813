/*
 * Holds a falloff profile as a list of FalloffDamageEntry range-scalar pairs, which area-of-effect
 * attributes can reference.
 */
using System.Collections.Generic;

using Carbon.Core;
using Carbon.Core.Attributes;
using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class FalloffAttributes : ObjectBase
    {
        private List<FalloffDamageEntry> falloffEntries;

        [PropertyMetadata(true, "Falloff Entries", "Falloff", "Falloff entries consisting of discrete distance-scalar pairs")]
        public List<FalloffDamageEntry> FalloffEntries
        {
            get => falloffEntries;
            set
            {
                SetField(ref falloffEntries, value);
                // Runs after the store on every set, registering reference behaviour by field name
                // strings, so renaming falloffEntries means updating both strings.
                ObjectReferencer.AddReferenceBehavior<FalloffAttributes>("falloffEntries", "falloffEntries[]");
            }
        }
    }
}
