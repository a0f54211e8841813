/*
 * A keyed collection of trigger volume descriptors that takes each item's key from its Name.
 */
namespace Carbon.Simulation.Data
{
    using Carbon.Core.Collections;
    using System.Runtime.CompilerServices;

    public class TriggerVolumeDescriptorCollection : KeyedCollection<string, TriggerVolumeDescriptor>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override string GetKeyForItem(TriggerVolumeDescriptor item)
        {
            return item.Name;
        }
    }
}
