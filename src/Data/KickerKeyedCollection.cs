/*
 * Keyed collection that indexes KickerAttributes entries by their KickerType, so each kicker type
 * maps to its settings.
 */
using Carbon.Core.Collections;
using System;

namespace Carbon.Simulation.Data
{
    public sealed class KickerKeyedCollection : KeyedCollection<KickerType, KickerAttributes>
    {
        protected override KickerType GetKeyForItem(KickerAttributes item)
        {
            // A null item has no key to read, so it is rejected here with an exception.
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            return item.KickerType;
        }
    }
}
