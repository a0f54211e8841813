/*
 * Holds tags in a list and answers membership queries: Has looks for an equal tag, and HasAny
 * stops at the first tag the predicate accepts.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A set of tags.
    /// </summary>
    public sealed class TagSet
    {
        public readonly Collection<Tag> Items = new Collection<Tag>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Has(Tag tag)
        {
            return Items.Contains(tag);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool HasAny<TContext>(TContext context, System.Func<Tag, TContext, bool> predicate)
        {
            // Passing the context in lets the predicate be a lambda that captures nothing; tags
            // are tried in list order.
            for (int i = 0; i < Items.Count; ++i)
            {
                if (predicate(Items[i], context))
                {
                    return true;
                }
            }
            // An empty set always gives false here.
            return false;
        }
    }
}
