/*
 * A dictionary from lifetime stage to a pooled list of blueprint elements that can itself be
 * released. Release hands every list to the collection pool's Ignore and then empties the
 * dictionary, so the dictionary can be reused.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Pooling;


namespace Carbon.Simulation
{
    public class LifetimeStageEBPECollection : System.Collections.Generic.Dictionary<EntityLifetimeStage, Collection<EntityBlueprintElement>>, IReleasable
    {
        private const int kLifetimeStageInitializersEstimate = 40;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IReleasable.Release()
        {
            foreach (var collection in Values)
            {
                Collection<EntityBlueprintElement>.PooledCollection.Ignore(collection);
            }
            
            Clear();
        }
    }
}
