/*
 * Indexes AttributeBuffers by their ID, so a bucket can find the buffer for an object's Suid by
 * key lookup.
 */
using Carbon.Attributes;
using Carbon.Core.Collections;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class AttributeBufferCollection : KeyedCollection<Suid, AttributeBuffer>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Suid GetKeyForItem(AttributeBuffer item)
        {
            return item.ID;
        }
    }
}
