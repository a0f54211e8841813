/*
 * Describes one power-up: the crate blueprint, the pick-up blueprint, an action and two
 * presentation references, each kept in a private field behind a plain property. GetChecksum folds
 * the entry IDs of all five references into one int with XOR. The result therefore depends on
 * which IDs are set, not on which field holds them.
 */
using Carbon.Attributes;
using Carbon.Core;
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Pipeline;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class PowerUpActionAttributes : ObjectBase
    {
        /// <summary>
        /// Fields without a modifier are private, and each starts as the default Reference value.
        /// CrateEBP, PickUpEBP and PowerUpView are marked RequiredReference, while Action and
        /// InfoViewAttributes are not.
        /// </summary>
        Reference<EntityBlueprint> m_CrateEBP;
        Reference<EntityBlueprint> m_PickUpEBP;
        Reference<ActionProviderBase> m_PowerUpAction;
        /// <summary>
        /// Both presentation references are typed only as ObjectBase, so any attribute object can
        /// be assigned here.
        /// </summary>
        Reference<ObjectBase> m_InfoViewAttributes;
        Reference<ObjectBase> m_PowerUpView;

        [RequiredReferenceAttribute]
        [PropertyMetadataAttribute(true, "Crate EBP", "Power Ups",
            "The crate that needs to be destroyed")]
        public Reference<EntityBlueprint> CrateEBP
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_CrateEBP;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_CrateEBP = value;
            }
        }

        [RequiredReferenceAttribute]
        [PropertyMetadataAttribute(true, "Pick Up", "Power Ups",
            "The pick up entity")]
        public Reference<EntityBlueprint> PickUpEBP
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_PickUpEBP;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_PickUpEBP = value;
            }
        }

        [PropertyMetadataAttribute(true, "Power Up Action", "Power Ups",
            "An action that can be rewarded via power ups")]
        public Reference<ActionProviderBase> Action
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_PowerUpAction;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_PowerUpAction = value;
            }
        }

        [PropertyMetadataAttribute(true, "Info View Attributes", "Presentation",
            "The UI display attributes for this power up (e.g. Name, Description, Icon)")]
        public Reference<ObjectBase> InfoViewAttributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_InfoViewAttributes;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_InfoViewAttributes = value;
            }
        }

        [RequiredReferenceAttribute]
        [PropertyMetadataAttribute(true, "Power Up View", "Presentation",
            "Presentation data for the power up")]
        public Reference<ObjectBase> PowerUpView
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_PowerUpView;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_PowerUpView = value;
            }
        }

        /// <summary>
        /// Each reference contributes its EntryId as an int, or 0 when the EntryId is null, and 0
        /// leaves an XOR unchanged. For example, with crate ID 5, pick-up ID 3 and the rest null: 9
        /// ^ 5 = 12, then 12 ^ 3 = 15, and with all five null the result is 9. Because XOR ignores
        /// order, swapping IDs between fields gives the same result, and the same ID in two fields
        /// cancels out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            // Start at 9 to save 0 for "null" checking
            return 9 ^ (m_CrateEBP.EntryId != null ? (int)m_CrateEBP.EntryId.ToUInt32() : 0) ^ (m_PickUpEBP.EntryId != null ? (int)m_PickUpEBP.EntryId.ToUInt32() : 0) ^ (m_PowerUpAction.EntryId != null ? (int)m_PowerUpAction.EntryId.ToUInt32() : 0) ^ (m_InfoViewAttributes.EntryId != null ? (int)m_InfoViewAttributes.EntryId.ToUInt32() : 0)
                    ^ (m_PowerUpView.EntryId != null ? (int)m_PowerUpView.EntryId.ToUInt32() : 0);
        }
    }
}
