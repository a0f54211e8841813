/*
 * Keys each ModeAttributes entry by its ModeID, so modes are looked up by EntityMode, and entries
 * still NotAssigned share a single key.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using LitJson;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// A keyed collection of EntityMode Attributes
    /// </summary>
    public sealed class EntityModeCollection : KeyedCollection<EntityMode, ModeAttributes>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override EntityMode GetKeyForItem(ModeAttributes item)
        {
            return item.ModeID;
        }
    }
}
