/*
 * Static pool of BuffAttributes objects. Initialize must run before Reserve or Release. Shutdown
 * takes out every pooled object and calls its Release, then releases the pool and resets the field
 * to its default.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public static class BuffAttributesFactory
    {
#region // Fields //

        static StackPool<BuffAttributes> sBuffAttributesPool;

#endregion // Fields / /

#region // Lifecycle //

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize()
        {
            sBuffAttributesPool = new StackPool<BuffAttributes>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Shutdown()
        {
            // Loops until the pool reports a Count of 0, taking one object out on each pass.
            while (sBuffAttributesPool.Count > 0)
            {
                var reserved = sBuffAttributesPool.Reserve();
                reserved.Release();
            }

            sBuffAttributesPool.Release();
            sBuffAttributesPool = default;
        }

#endregion // Lifecycle //

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BuffAttributes Reserve()
        {
            return sBuffAttributesPool.Reserve();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Release(BuffAttributes released)
        {
            // Recycle puts the object back, where a later Reserve can hand it out again.
            sBuffAttributesPool.Recycle(released);
        }
    }
}
