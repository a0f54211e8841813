/*
 * Groups roster slots under a required category ID, as a plain serializable object rather than an
 * ObjectBase attribute type.
 */
namespace Carbon.Simulation.Data
{
    using Carbon.Attributes;
    using Carbon.Core;
    using Carbon.Core.Collections;
    using System.Runtime.CompilerServices;

    [System.Serializable]
    public sealed class RosterItemCategoryAttributes
    {
        private string categoryID;
        private Collection<RosterSlotAttributes> rosterSlots;

        [RequiredString]
        [PropertyMetadata(true, "Category ID", "Roster", "The category in the layout.")]
        public string CategoryID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => categoryID;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => categoryID = value;
        }

        /// <summary>
        /// Null until assigned, since no constructor or initializer creates the collection; each
        /// RosterSlotAttributes in it holds its own array of item references.
        /// </summary>
        [PropertyMetadata(true, "Roster Slots", "Roster", "A set of RosterItemSlot associated with this Category.")]
        public Collection<RosterSlotAttributes> RosterSlots
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => rosterSlots;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => rosterSlots = value;
        }
    }
}
