/*
 * Pooled component that holds the task currently assigned to an entity. It owns that task:
 * releasing the component releases the task too. The checksum hashes the task's checksum on top of
 * the seed 17.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    [EntityComponent(GenerateBackingClass = false)]
    public sealed class TaskComponent : PooledComponentBase<Sim, TaskComponent>
    {
        public TaskBase CurrentTask;

        #region // Pool Interface //

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnPoolObjectReleased()
        {
            // The task is released and the reference cleared, so the next user of the component
            // starts with no task.
            CurrentTask?.Release();
            CurrentTask = null;
        }

        #endregion // Pool Interface //

        #region // Checksum //

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            unchecked
            {
                int hash = 17;
                // With no task, null is passed instead of a checksum.
                hash = FNV1a.Hash(hash, CurrentTask?.GetChecksum());
                return hash;
            }
        }

        #endregion // Checksum //
    }
}
