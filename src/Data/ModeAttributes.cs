/*
 * Describes one entity mode: its ID, the actions tied to entering and leaving it, and an optional
 * timed move to another mode. EntityModeCollection keys these objects by ModeID, so the ID is also
 * the lookup key. A timed move needs three values together: AutoTransition, TransitionTime and
 * DestinationMode.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.DevOverride;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// This class represent various settings of a single Entity Mode
    /// </summary>
    public sealed class ModeAttributes
    {
        #region Fields
        /// <summary>
        /// NotAssigned until the designer assigns an ID. Entries still NotAssigned all collide on the same
        /// key.
        /// </summary>
        private EntityMode   mModeID             = EntityMode.NotAssigned;
        /// <summary>
        /// Both action references start as Empty rather than null, so a mode with no enter or exit
        /// action still holds the Empty reference.
        /// </summary>
        private Reference<ActionProviderBase> mActionOnEnter = Reference<ActionProviderBase>.Empty;
        private bool         mAutoTransition     = false;
        private Real         mTransitionTime     = Real.Zero;
        /// <summary>
        /// Backs DestinationMode despite its name, so the field and the property are one value
        /// under two names.
        /// </summary>
        private EntityMode   mNextMode           = EntityMode.NotAssigned;
        private Reference<ActionProviderBase> mActionOnExit = Reference<ActionProviderBase>.Empty;
        #endregion

        /// <summary>
        /// Changing ModeID on an item already inside an EntityModeCollection changes what
        /// GetKeyForItem returns for it, so set the ID before adding the item.
        /// </summary>
        [PropertyMetadata(true, "Mode ID", "Entity Mode", "The ID of this mode.")]
        public EntityMode ModeID
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mModeID; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mModeID = value; }
        }

        [PropertyMetadata(true, "Action on Mode Enter", "Entity Mode", "The action to be executed when the entity enters this Mode")]
        public Reference<ActionProviderBase> ActionOnEnter
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mActionOnEnter; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mActionOnEnter = value; }
        }
        
         /// <summary>
         /// The three transition values are stored independently: nothing here checks that
         /// TransitionTime or DestinationMode were set when this is true, so with the defaults the
         /// destination stays NotAssigned.
         /// </summary>
         [PropertyMetadata(true, "Auto transition", "Entity Mode", "If true, the entity will automatically transition to the Destination Mode after Transition Time has elapsed.")]
        public bool AutoTransition
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mAutoTransition; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mAutoTransition = value; }
        }

        [PropertyMetadata(true, "Transition Time", "Entity Mode", "The time it takes to transition from this Mode to the destination Mode")]
        public Real TransitionTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mTransitionTime; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mTransitionTime = value; }
        }

        [PropertyMetadata(true, "Destination Mode", "Entity Mode", "The Mode to enter if the entity auto transitions from this Mode.")]
        public EntityMode DestinationMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mNextMode; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mNextMode = value; }
        }

        [PropertyMetadata(true, "Action on Mode Exit", "Entity Mode", "The action to be executed when the entity exits this Mode")]
        public Reference<ActionProviderBase> ActionOnExit
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mActionOnExit; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mActionOnExit = value; }
        }
    }
}
