using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Synchronous pooled event that asks for one tech to be changed on its owner by the given
    /// operation.
    /// </summary>
    public class ModifyTechEvent<TEntity> : SynchronousEvent<ModifyTechEvent<TEntity>>
        where TEntity : EntityType
    {
        public Entity<TEntity> TechOwner
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        public TechAttributes TechAttributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        public ModificationOperation TechModifyOperation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// A fake tech (a stand-in for a production lock) gets only the direct change, none that
        /// reaches realizations or supersets; the techs posted here are real ones.
        /// </summary>
        public bool TechIsFake
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ModifyTechEvent<TEntity> GetEvent(Entity<TEntity> techOwner,
                                                        TechAttributes techAttributes,
                                                        ModificationOperation techModifyOperation)
        {
            // Pooled instance; all three properties are overwritten here, so values left from an
            // earlier use never leak through.
            var modifyTechEvent = SynchronousEvent<ModifyTechEvent<TEntity>>.GetEvent();

            modifyTechEvent.TechOwner = techOwner;
            modifyTechEvent.TechAttributes = techAttributes;
            modifyTechEvent.TechModifyOperation = techModifyOperation;

            return modifyTechEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Only the reference-typed properties are cleared on release; the operation value
            // stays until the next GetEvent overwrites it.
            TechOwner = null;
            TechAttributes = null;
        }
    }
}
