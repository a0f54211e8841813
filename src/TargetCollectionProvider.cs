/*
 * A target provider that walks a collection in order: each GetNext hands out the next target and
 * advances the cursor. Once the cursor reaches the count, it returns false with
 * Target<TEntity>.None until Reset sets the cursor back to zero.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    public class TargetCollectionProvider<TEntity> : ITargetProvider<TEntity> where TEntity : EntityType
    {
        #region Static Values

        public static readonly TargetCollectionProvider<TEntity> None = new TargetCollectionProvider<TEntity>();

        #endregion Static Values
        
        #region Fields

        private readonly Collection<Target<TEntity>> mTargetCollection;
        private int mEnumerationIndex;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TargetCollectionProvider()
        {
            mTargetCollection = new Collection<Target<TEntity>>();
        }
        
        #endregion Fields

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetNext(out Target<TEntity> target)
        {
            // Example: with 2 targets, the first two calls return them and move the cursor to 1
            // and then 2; the third call returns false.
            if (mEnumerationIndex < mTargetCollection.Count)
            {
                target = mTargetCollection[mEnumerationIndex];
                ++mEnumerationIndex;
                return (true);
            }

            target = Target<TEntity>.None;
            return (false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            mEnumerationIndex = 0;
        }
    }
}
