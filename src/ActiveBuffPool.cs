using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled container whose Release empties both lists for reuse.
    /// </summary>
    public class ActiveBuffPool : IReleasable
    {
        private const int kBuffPoolSize = 4;

        /// <remarks>
        /// When multiple unprocessed buff modification actions are present for the same buff entry it's important to
        /// remember both Add and Remove appended actions are processed one after another. However, only one modification action is ever processed per buff
        /// even if multiple are present.
        /// Remove then Add: it is treated as if the same buff was added again.
        /// Add then Remove: it is treated as if the buff never got added, so this same applied buff entry won't be reprocessed again (i.e. Unity events).
        /// </remarks>
        /// <example>
        /// Example A:
        /// Remove:
        /// Add:
        /// Result applied buffs: entry was added.
        ///
        /// Example B:
        /// Add: Buff 1
        /// Remove: Buff 1
        /// Result applied buffs: entry doesn't exist
        ///
        /// Example C:
        /// Remove:
        /// Add: Buff 1
        /// Result applied buffs: Buff 1 was added
        /// </example>
        public Collection<BuffModifiedAction> UnprocessedBuffModifications = new Collection<BuffModifiedAction>(kBuffPoolSize);
        public Collection<AppliedBuffEntry> AppliedBuffs = new Collection<AppliedBuffEntry>(kBuffPoolSize);

        /// <remarks> Should be called before removing any intent based triggers or targets as to properly apply the state of the buff </remarks>
        public void UpdateAppliedBuffs()
        {
            // Pending changes are applied in the order they were queued, so Add then Remove of one
            // entry cancels out.
            foreach (BuffModifiedAction unprocessedBuffModification in UnprocessedBuffModifications)
            {
                switch (unprocessedBuffModification.Mode)
                {
                    case ModificationOperation.Add:
                        {
                            AppliedBuffs.Add(unprocessedBuffModification.BuffEntry);
                        }
                        break;
                    case ModificationOperation.Remove:
                        {
                            AppliedBuffs.Remove(unprocessedBuffModification.BuffEntry);
                        }
                        break;
                }
            }

            UnprocessedBuffModifications.Clear();
            // Applied buffs are kept sorted by BuffComparison after every update.
            AppliedBuffs.Sort(BuffUtilities.BuffComparison);
        }

        public void Release()
        {
            AppliedBuffs.Clear();
            UnprocessedBuffModifications.Clear();
        }
    }
}
