/*
 * Ties a power-up entity to the trigger volume that starts its collection, held as one reference
 * to TriggerVolumesAttributes.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class PowerUpAttributes : EntityBlueprintElement
    {
        /// <summary>
        /// Carries no RequiredReference attribute, unlike the blueprint references in
        /// PowerUpActionAttributes; the setter stores any value as given.
        /// </summary>
        private Reference<TriggerVolumesAttributes> m_CollectionTrigger;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PowerUpAttributes() { }

        [PropertyMetadata(true, "Collection Trigger", "Power Up Settings",
            "The volume used to trigger power up collection.")]
        public Reference<TriggerVolumesAttributes> CollectionTrigger
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_CollectionTrigger;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_CollectionTrigger = value;
            }
        }
    }
}
