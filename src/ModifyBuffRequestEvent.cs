/*
 * Defines a pooled synchronous event that asks for buffs to be added, removed or set on one
 * entity. GetEvent reserves an instance, sets the entity, operation, scalar and immediate flag,
 * and appends the given buffs to the reused BuffsToApply list. OnEventReleased clears that list so
 * the next reservation starts empty.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Logging;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ModifyBuffRequestEvent : SynchronousEvent<ModifyBuffRequestEvent>
    {
        public readonly Collection<BuffAttributes> BuffsToApply;
        public Entity<Sim> EntityToBuff { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public ModificationOperation BuffModification { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        /// <summary>
        /// Defaults to 1 in GetEvent, so one application of the listed buffs is requested unless
        /// the caller asks for more.
        /// </summary>
        public int Scalar { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        /// <summary>
        /// Defaults to false in GetEvent. Callers set it to true to request immediate processing.
        /// </summary>
        public bool ProcessRequestImmediately { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        /// <summary>
        /// The pool makes the event once; its buff list is reused, sized for the most buffs a
        /// request may carry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ModifyBuffRequestEvent()
        {
            BuffsToApply = new Collection<BuffAttributes>(ModifyBuffRequest<Sim>.kExpectedBuffsPerFramePerEntity);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ModifyBuffRequestEvent GetEvent(Entity<Sim> entityToBuff, ICollection<BuffAttributes> buffsToApply,
                                  ModificationOperation buffModification, int scalar = 1,
                                  bool processRequestImmediately = false)
        {
            ModifyBuffRequestEvent toReturn = CarbonPool<ModifyBuffRequestEvent>.Reserve();
            toReturn.EntityToBuff = entityToBuff;
            toReturn.BuffModification = buffModification;
            toReturn.Scalar = scalar;
            toReturn.ProcessRequestImmediately = processRequestImmediately;
            // AddRange appends rather than replaces, which is correct only because OnEventReleased
            // emptied the list when this instance was last released.
            toReturn.BuffsToApply.AddRange(buffsToApply);
            return toReturn;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Without this clear, a reused event would keep the previous request's buffs ahead of
            // the new ones.
            BuffsToApply.Clear();
        }
    }
}
