/*
 * Carries one request to change a tech on an owner entity's tech tree: which owner, which tech's
 * attributes, and the operation to apply. Callers build it through GetEvent for an ordinary change
 * or GetLockoutEvent for a production's lock. Both factories fill every property, so no values
 * from an earlier use of a handed-back instance carry over. On release, the two reference
 * properties are dropped.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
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
        /// A fake tech (a production's lock on its tech) gets only the direct change, none that
        /// reaches realizations or supersets.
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
            // The instance comes from the base class's GetEvent, and all of its state is then set
            // here.
            var modifyTechEvent = SynchronousEvent<ModifyTechEvent<TEntity>>.GetEvent();

            modifyTechEvent.TechOwner = techOwner;
            modifyTechEvent.TechAttributes = techAttributes;
            modifyTechEvent.TechModifyOperation = techModifyOperation;
            // This is set explicitly because an instance the base hands back may still hold true
            // from an earlier lockout event.
            modifyTechEvent.TechIsFake = false;

            return modifyTechEvent;
        }

        /// <summary>
        /// A fake tech is a production's lock on its tech (TechTreeProcessor's production-lock
        /// handlers): the operation locks or releases the tech on the owner's tree.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ModifyTechEvent<TEntity> GetLockoutEvent(Entity<TEntity> techOwner,
                                                               TechAttributes techAttributes,
                                                               ModificationOperation techModifyOperation)
        {
            // GetEvent resets TechIsFake to false, so the flag must be set after this call and not
            // before it.
            ModifyTechEvent<TEntity> modifyTechEvent = GetEvent(techOwner, techAttributes, techModifyOperation);
            modifyTechEvent.TechIsFake = true;

            return modifyTechEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Only the references are cleared. TechModifyOperation and TechIsFake keep their
            // values until the next GetEvent overwrites them.
            TechOwner = null;
            TechAttributes = null;
        }
    }
}
