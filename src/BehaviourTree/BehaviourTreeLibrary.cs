/*
 * Resolves a BehaviourTreeType to a built tree. It compares the enum value's name with the Name of
 * every tree attributes entry in the database, then asks the provider for the tree of the matching
 * entry.
 */
using System.Runtime.CompilerServices;
using Carbon.Simulation.Data;

namespace Carbon.Simulation.BehaviourTree
{
    /// <summary>
    /// The trees the provider built, found by their kind: the tree whose data bears the kind's
    /// name.
    /// </summary>
    public sealed class BehaviourTreeLibrary<TContext> where TContext : ContextBase
    {
        private readonly BehaviourTreeProviderService<TContext> mProvider;
        private readonly Carbon.Attributes.IAttributeDatabase mDatabase;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BehaviourTreeLibrary(BehaviourTreeProviderService<TContext> provider, Carbon.Attributes.IAttributeDatabase database)
        {
            mProvider = provider;
            mDatabase = database;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryResolveBehaviourTree(BehaviourTreeType type, out IBehaviourTree<TContext> behaviourTree)
        {
            behaviourTree = null;
            // A missing provider or database, or the None type, returns false with a null tree
            // instead of throwing.
            if (mProvider == null || mDatabase == null || type == BehaviourTreeType.None)
            {
                return false;
            }
            string name = type.ToString();
            // The first entry whose Name equals the enum name wins, and later entries with the
            // same name are never reached. For example, a value named Patrol matches only
            // attributes named exactly "Patrol", since string == is case-sensitive.
            foreach (BehaviourTreeAttributes<TContext> attributes in mDatabase.GetAll<BehaviourTreeAttributes<TContext>>())
            {
                if (attributes.Name == name)
                {
                    behaviourTree = mProvider.GetBehaviourTree(attributes);
                    // If the provider returns null for a match, the search still ends with false
                    // and no other entries are tried.
                    return behaviourTree != null;
                }
            }
            return false;
        }
    }
}
