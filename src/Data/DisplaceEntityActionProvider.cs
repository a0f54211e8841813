/*
 * Stores the settings for displacing an entity: reference point, direction, offset, speed, whether
 * the entity may pass behind the origin, and event triggers keyed by displacement event. It builds
 * a DisplaceEntityAction from this provider. The defaults are Origin, Pull, zero offset, zero
 * speed and no pull-behind.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Datum;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class DisplaceEntityActionProvider : ActionProviderBase, IPostProcessed
    {
        private DisplacementRelativity mRelativeTo = DisplacementRelativity.Origin;
        private DisplacementType mType = DisplacementType.Pull;
        /// <summary>
        /// Offset and speed both start at Real.Zero, and no setter here checks a range, so a zero
        /// or negative value is stored as given.
        /// </summary>
        private Real mOffsetDistance = Real.Zero;
        private Real mSpeed = Real.Zero;
        private bool mPullBehindCasterAllowed = false;
        /// <summary>
        /// Has no initializer, so EventTriggers returns null until something assigns a collection.
        /// </summary>
        private EventTriggerCollection<DisplacementTriggerEventID, DisplacementSimEventTrigger> mEventTriggers;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction() { return new DisplaceEntityAction(this); }

        [PropertyMetadata(true, "Relative To", "Displacement", "Whether the displacement should be calculated relative to the origin or the target.")]
        public DisplacementRelativity RelativeTo
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mRelativeTo; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mRelativeTo = value; }
        }

        [PropertyMetadata(true, "Displacement Type", "Displacement", "Should the displacement go towards or away from the caster.")]
        public DisplacementType DisplacementType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mType; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mType = value; }
        }

        [PropertyMetadata(true, "Offset Distance", "Displacement", "Meaning varies based off of RelativeTo and DisplacementType")]
        public Real OffsetDistance
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mOffsetDistance; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mOffsetDistance = value; }
        }

        [PropertyMetadata(true, "Displacement Speed", "Displacement", "How fast the displaced entity will move.")]
        public Real Speed
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mSpeed; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mSpeed = value; }
        }

        [PropertyMetadata(true, "Pull Behind Caster Allowed", "Displacement", "Whether or not the displacement will allow the unit to be pulled past the displacement origin.")]
        public bool PullBehindCasterAllowed
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mPullBehindCasterAllowed; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mPullBehindCasterAllowed = value; }
        }

        [PropertyMetadata(true, "Event Triggers", "Displacement", "Events that run at various points in the displacement.")]
        public EventTriggerCollection<DisplacementTriggerEventID, DisplacementSimEventTrigger> EventTriggers
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mEventTriggers; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mEventTriggers = value; }
        }

        /// <summary>
        /// The override has an empty body, so this provider adds no step of its own once the
        /// attribute database finishes loading, even though it implements IPostProcessed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnLoadComplete(Attributes.IAttributeDatabase attributeDB)
        {
        }
    }
}
