/*
 * Keys each ResourceReportInfo by its Resource tag, so lookups by tag find that resource type's
 * info.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ResourceInfoCollection : KeyedCollection<Tag, ResourceReportInfo>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Tag GetKeyForItem(ResourceReportInfo resourceInfo) => resourceInfo.Resource;
    }
}
