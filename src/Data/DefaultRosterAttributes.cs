/*
 * Carries a category's default roster as an array of references to RosterItemAttributes, exposed
 * through a plain property that neither copies nor checks the array.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class DefaultRosterAttributes : EntityBlueprintElement
    {
        /// <summary>
        /// Starts null until set; the getter hands back this same array, so edits to its elements
        /// change the stored roster.
        /// </summary>
        private Reference<RosterItemAttributes>[] m_Roster;

        [PropertyMetadata(true, "Items", "Roster",
            "Roster for this category")]
        public Reference<RosterItemAttributes>[] Items
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_Roster;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_Roster = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DefaultRosterAttributes() { }
    }
}
