/*
 * Adds the provider's SelfTags to the thread entity and removes its RemoveSelfTags, recording in
 * the state which tags actually changed so that Undo reverses just those. Undo removes the
 * recorded added tags and re-adds the recorded removed ones. Each of these steps runs only when
 * the provider lists tags of that kind.
 */
#region Using Directives

using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

#endregion Using Directives

namespace Carbon.Simulation
{
    /// <summary>
    /// Action that adds and removes tags from targets.
    /// </summary>
    public partial class ChangeTagsAction : PrincipalActionBase<ChangeTagsAction.State, ChangeTagsActionProvider>, IUndoAction
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnNewState(State state)
        {
            // Both records start empty for each acquired state, so a step skipped in OnExecute
            // leaves its record empty.
            state.AddedTags = new BitwiseEnum<TagID>();
            state.RemovedTags = new BitwiseEnum<TagID>();
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected sealed override void OnReleaseStateContainer(State state)
        {
            state.AddedTags = default;
            state.RemovedTags = default;
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionResult OnExecute(State state, Entity<Sim> principal, ref ActionContext context, ActionDependencies dependencies, ActionThread thread)
        {
            var entity = thread.Entity;
            var entityTagsData = entity.Data.Get<TagsData>();

            // An empty tag set skips the call and leaves the matching record as OnNewState set it.
            if (!ActionProvider.SelfTags.IsEmpty)
            {
                // The out value is the set AddTags reports as added, and it is what Undo later
                // removes.
                entityTagsData.AddTags(ActionProvider.SelfTags, out state.AddedTags);
            }

            if (!ActionProvider.RemoveSelfTags.IsEmpty)
            {
                entityTagsData.RemoveTags(ActionProvider.RemoveSelfTags, out state.RemovedTags);
            }

            return ActionResult.SuccessResult;
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IUndoAction.Undo(ActionStateContainer state)
        {
            var entity = state.Thread.Entity;
            var typedState = (State)state;
            // Both records are copied to locals first because the calls below write their out
            // results back into typedState.RemovedTags and typedState.AddedTags. The second block
            // must use the value captured here, not the field the first block has just
            // overwritten.
            var addedTags = typedState.AddedTags;
            var removedTags = typedState.RemovedTags;

            var typedActionProvider = (ChangeTagsActionProvider)state.ActionProvider;
            {
                var selfEntityTags = typedActionProvider.SelfTags;
                // The provider's current set only decides whether this step runs; the tags
                // actually removed are the recorded ones.
                if (!selfEntityTags.IsEmpty)
                {
                    var entityTagsData = entity.Data.Get<TagsData>();
                    entityTagsData.RemoveTags(addedTags, out typedState.RemovedTags);
                }
            }
            {
                var removeSelfEntityTags = typedActionProvider.RemoveSelfTags;
                if (!removeSelfEntityTags.IsEmpty)
                {
                    var entityTagsData = entity.Data.Get<TagsData>();
                    entityTagsData.AddTags(removedTags, out typedState.AddedTags);
                }
            }
        }

        public partial class State : ActionStateContainer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetChecksum()
            {
                var hash = base.GetChecksum();
                unchecked
                {
                    // Both tag sets are folded in as hash * 23 + value, with wraparound on
                    // overflow.
                    hash = (hash * 23) + AddedTags.GetHashCode();
                    hash = (hash * 23) + RemovedTags.GetHashCode();
                }

                return hash;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public State()
            {
            }
        }
    }
}
