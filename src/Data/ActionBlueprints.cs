/*
 * Defines blueprint providers for simulation actions. Each provider holds editable settings and
 * overrides CreateAction to build its matching action, passing itself. The loop, parallel and
 * sequential providers build composites from references to other providers, while the vitals,
 * inventory and area-of-effect providers describe single effects. The two weapon subclasses are
 * built in code from a WeaponAttributes and override virtual getters so that values come from the
 * weapon or are fixed, such as Damage for the operation and Target for the impact location. Only
 * getters are overridden, so the inherited setters still write base fields that those getters
 * ignore.
 */
using Q64 = Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Wraps one other provider by reference, together with how many times it repeats.
    /// </summary>
    [AttributeType]
    public sealed class LoopActionProvider : ActionProviderBase
    {
        [RequiredReference]
        [PropertyMetadata(true, "Action To Loop", "Action Settings", "The action that gets looped.")]
        public Reference<ActionProviderBase> ActionToLoop
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mActionToLoop;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mActionToLoop = value;
            }
        }

        /// <summary>
        /// Chooses between running without end and stopping after MaxIterations; MaxIterations
        /// matters only in the second mode.
        /// </summary>
        [PropertyMetadata(true, "Execution Mode", "Action Settings", 
            "How the loop determines how many times it should iterate. Infinite will run the loop forever. Iteration Count will loop for the number of times specified in the Max Iterations field.")]
        public LoopExecutionType ExecutionMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mExecutionMode;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mExecutionMode = value;
            }
        }

        /// <summary>
        /// The range gives only a lower bound of zero; the setter itself stores any int, negative
        /// values included.
        /// </summary>
        [ValueRange(MinValue = 0.0)]
        [PropertyMetadata(true, "Max Iterations", "Action Settings", "The number of times the loop should iterate if the ExecutionType is set to Iteration Count")]
        public int MaxIterations
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mMaxIterations;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mMaxIterations = value;
            }
        }

        /// <summary>
        /// Hands the new action this provider instance rather than copies of its settings.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new LoopAction(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LoopActionProvider()
        {
            
        }

        private Reference<ActionProviderBase> mActionToLoop;
        private LoopExecutionType mExecutionMode;
        private int mMaxIterations;
    }

    /// <summary>
    /// Runs several referenced providers side by side. The execution mode decides when the
    /// composite ends, and UndoActionsOnSuccess decides whether children are undone once it
    /// completes.
    /// </summary>
    [AttributeType]
    public sealed class ParallelCompositeActionProvider : ActionProviderBase
    {
        /// <summary>
        /// Carries no RequiredReference, unlike ActionToLoop, so this array may be left unassigned,
        /// in which case the field stays null.
        /// </summary>
        [PropertyMetadata(true, "Parallel Actions", "Action Settings", "A list of actions to run at the same time as each other.")]
        public Reference<ActionProviderBase>[] ParallelActions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mParallelActions;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mParallelActions = value;
            }
        }

        /// <summary>
        /// Example: with three children, the any-complete mode succeeds as soon as the first child
        /// succeeds, while the all-complete mode waits for all three children to succeed.
        /// </summary>
        [PropertyMetadata(true, "Execution Mode", "Action Settings",
            "Determines when the parallel action decides it's finished. SUCCEEDONANYACTIONCOMPLETE will complete the parallel action " +
            "when any of its child actions succeed. SUCCEEDONALLACTIONCOMPLETE will wait for all child actions to succeed before " +
            "succeeding itself.")]
        public ParallelExecutionType ExecutionMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mExecutionMode;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mExecutionMode = value;
            }
        }

        [PropertyMetadata(true, "Undo Actions On Success", "Action Settings", "Indicates if the child actions should be undone when the parallel action completes.")]
        public bool UndoActionsOnSuccess
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mUndoActionsOnSuccess;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mUndoActionsOnSuccess = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ParallelCompositeActionProvider()
        {
            
        }

        /// <summary>
        /// Like the other providers, passes itself to the action it builds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new ParallelCompositeAction(this);
        }

        private Reference<ActionProviderBase>[] mParallelActions;
        private ParallelExecutionType mExecutionMode;
        private bool mUndoActionsOnSuccess;
    }

    /// <summary>
    /// Same shape as the parallel provider but without an execution mode: the referenced actions
    /// run one after another.
    /// </summary>
    [AttributeType]
    public sealed class SequentialCompositeActionProvider : ActionProviderBase
    {
        [PropertyMetadata(true, "Sequential Actions", "Action Settings", "The actions to perform in sequence.")]
        public Reference<ActionProviderBase>[] SequentialActions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mSequentialActions;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mSequentialActions = value;
            }
        }

        /// <summary>
        /// Same meaning as the parallel provider's flag, applied when the sequence completes.
        /// </summary>
        [PropertyMetadata(true, "Undo Actions On Success", "Action Settings", "Indicates if the child actions should be undone when the sequential action completes.")]
        public bool UndoActionsOnSuccess
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mUndoActionsOnSuccess;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mUndoActionsOnSuccess = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SequentialCompositeActionProvider()
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new SequentialCompositeAction(this);
        }

        private Reference<ActionProviderBase>[] mSequentialActions;
        private bool mUndoActionsOnSuccess;
    }

    /// <summary>
    /// Has no AttributeType attribute and no parameterless constructor, so it is built in code from
    /// a WeaponAttributes. The getters override the base ones to report weapon values.
    /// </summary>
    public class WeaponModifyVitalsActionProvider : ModifyVitalsActionProvider
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WeaponModifyVitalsActionProvider(WeaponAttributes weaponAttributes)
        {
            mWeaponAttributes = weaponAttributes;
        }

        /// <summary>
        /// Fixed to Damage, whatever the inherited setter was given.
        /// </summary>
        public override VitalsOperator Operation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return VitalsOperator.Damage;
            }
        }

        public override Q64.Real Amount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // With no weapon the damage amount falls back to zero and CanKill to false.
                return mWeaponAttributes != null ? mWeaponAttributes.Amount : Q64.Real.Zero;
            }
        }

        public override bool CanKill
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // WeaponAttributes has no kill setting; a weapon's hit (always Damage) can kill.
                return mWeaponAttributes != null;
            }
        }

        public override WeaponDamageModifierAttributes[] DamageModifiers
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // With no weapon this returns null, not an empty array.
                return mWeaponAttributes != null ? mWeaponAttributes.DamageModifiers : null;
            }
        }

        public override VitalsExclusionAttributes VitalsExclusionAttributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Read straight from the weapon with no null check, so this getter needs a weapon.
                return mWeaponAttributes.VitalsExclusionAttributes;
            }
        }

        /// <summary>
        /// Not declared on ModifyVitalsActionProvider, so it overrides a member higher in the
        /// hierarchy. It returns a requirement built from an EntityAliveRequirement rather than any
        /// weapon setting.
        /// </summary>
        public override Reference<RequirementBase> PrincipalRequirement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return sAliveRequirement;
            }
        }

        /// <summary>
        /// Runs before the first instance is made or any static member is used, so
        /// PrincipalRequirement never sees an unassigned reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static WeaponModifyVitalsActionProvider()
        {
            // One requirement reference is shared by all weapon vitals providers.
            sAliveRequirement = new EntityAliveRequirement().CreateEntityReference<RequirementBase>();
        }

        private static readonly Reference<RequirementBase> sAliveRequirement;
        /// <summary>
        /// Readonly and assigned only in the constructor, so an instance always reads from the same
        /// weapon object.
        /// </summary>
        private readonly WeaponAttributes mWeaponAttributes;
    }

    /// <summary>
    /// Its settings are virtual, so subclasses such as the weapon provider can replace where each
    /// value comes from.
    /// </summary>
    [AttributeType]
    public class ModifyVitalsActionProvider : ActionProviderBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ModifyVitalsActionProvider()
        {
            
        }

        /// <summary>
        /// None is blacklisted from the values offered for this property, but the setter does not
        /// reject it.
        /// </summary>
        [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.Blacklist,
            typeof(VitalsOperator),
            VitalsOperator.None)]
        [PropertyMetadata(true, "Operation", "Action Settings", "The type of operation to perform.")]
        public virtual VitalsOperator Operation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mOperation;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mOperation = value;
            }
        }

        /// <summary>
        /// Lower bound of zero; the direction, damage or healing, comes from Operation, so Amount
        /// is a magnitude.
        /// </summary>
        [ValueRange(MinValue = 0.0)]
        [PropertyMetadata(true, "Amount", "Action Settings", "The amount of damage or healing when the operation occurs")]
        public virtual Q64.Real Amount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mAmount;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mAmount = value;
            }
        }

        /// <summary>
        /// The weapon subclass ignores this field and reports true whenever it has a weapon.
        /// </summary>
        [PropertyMetadata(true, "Can Kill", "Action Settings", "Whether the damage action can administer the killing blow to an entity.")]
        public virtual bool CanKill
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mCanKill;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mCanKill = value;
            }
        }

        /// <summary>
        /// On the base class this is whatever was assigned and may be null; the weapon subclass
        /// returns the weapon's array, or null when there is no weapon.
        /// </summary>
        [PropertyMetadata(true, "Damage modification vs armor types", "Action Settings", "Damage modification done against different armor types")]
        public virtual WeaponDamageModifierAttributes[] DamageModifiers
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mDamageModifiers;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mDamageModifiers = value;
            }
        }

        [PropertyMetadata(true, "Vitals to be excluded", "Action Settings", "The collection of vitals that are not modified by this action")]
        public virtual VitalsExclusionAttributes VitalsExclusionAttributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mVitalsExclusionAttributes;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mVitalsExclusionAttributes = value;
            }
        }

        /// <summary>
        /// The weapon subclass does not override this, so on a weapon provider it returns the base
        /// field, which stays false unless the inherited setter was called.
        /// </summary>
        [PropertyMetadata(true, "Is Commander Ability", "Action Settings", "Whether the vitals change comes from a commander ability.")]
        public virtual bool IsCommanderAbility
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mIsCommanderAbility;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mIsCommanderAbility = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            // The action reads the virtual properties, not the fields, so overrides in
            // subclasses take effect.
            return new ModifyVitalsAction(this);
        }

        /// <summary>
        /// Backing fields for the base getters. The weapon subclass leaves them at their defaults
        /// unless its inherited setters are used.
        /// </summary>
        private VitalsOperator mOperation;
        private Q64.Real mAmount;
        private bool mCanKill;
        private WeaponDamageModifierAttributes[] mDamageModifiers;
        private VitalsExclusionAttributes mVitalsExclusionAttributes;
        private bool mIsCommanderAbility;
    }

    /// <summary>
    /// Adds to or removes from one referenced inventory, by a flat amount or a percentage as
    /// TransactionUnit selects.
    /// </summary>
    [AttributeType]
    public class ModifyInventoryActionProvider : ActionProviderBase
    {
        [RequiredReference]
        [PropertyMetadata(true, "Inventory ID", "Action Settings", "The inventory to modify.")]
        public Reference<InventoryAttributes> InventoryID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mInventoryID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mInventoryID = value;
            }
        }

        /// <summary>
        /// Lower bound of zero; TransactionOperator gives the direction, so this value stays a
        /// magnitude.
        /// </summary>
        [ValueRange(MinValue = 0.0)]
        [PropertyMetadata(true, "Transaction Amount", "Action Settings", "The amount of the transaction.")]
        public Q64.Real TransactionAmount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mTransactionAmount;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mTransactionAmount = value;
            }
        }

        /// <summary>
        /// Inside this class TransactionOperator also names the property; the full name refers to
        /// the enum type.
        /// </summary>
        [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.Blacklist, 
            typeof(TransactionOperator),
            Carbon.Simulation.TransactionOperator.None)]
        [PropertyMetadata(true, "Transaction Operator", "Action Settings", "Determines if the amount is Added or Removed.")]
        public TransactionOperator TransactionOperator
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mTransactionOperator;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mTransactionOperator = value;
            }
        }

        /// <summary>
        /// Unlike the operator, no value of this enum is blacklisted.
        /// </summary>
        [PropertyMetadata(true, "Transaction Unit", "Action Settings", "Determines if the amount represents a flat or percentage value.")]
        public TransactionUnit TransactionUnit
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mTransactionUnit;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mTransactionUnit = value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ModifyInventoryActionProvider()
        {

        }

        /// <summary>
        /// Passes itself, so the action can read the inventory reference, amount, operator and unit
        /// from one object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new ModifyInventoryAction(this);
        }

        private Reference<InventoryAttributes> mInventoryID;
        private Q64.Real mTransactionAmount;
        private TransactionOperator mTransactionOperator;
        private TransactionUnit mTransactionUnit;
    }

    /// <summary>
    /// Built in code from a weapon and from the action to run in the area. Only the area shape is
    /// taken from the weapon's AreaOfEffectAction; the action comes from the constructor argument,
    /// and the impact location is fixed.
    /// </summary>
    public class WeaponAreaOfEffectActionProvider : AreaOfEffectActionProvider
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WeaponAreaOfEffectActionProvider(WeaponAttributes weaponAttributes, ActionProviderBase actionExecutedByAOE)
        {
            mWeaponAttributes = weaponAttributes;
            // Wraps the given provider object in a reference once, at construction, for
            // ActionToExecute to return.
            mActionExecutedByAOE = actionExecutedByAOE.CreateEntityReference();
        }

        /// <summary>
        /// Returns the reference made in the constructor, ignoring the inherited field.
        /// </summary>
        public override Reference<ActionProviderBase> ActionToExecute
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mActionExecutedByAOE;
            }
        }

        public override Reference<AreaOfEffectAttributes> AreaOfEffect
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Read through the weapon's AreaOfEffectAction on each call, so both must be
                // non-null whenever the area is read.
                return mWeaponAttributes.AreaOfEffectAction.AreaOfEffect;
            }
        }

        public override ActionPositionSelection ImpactLocation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Always centred on the target, whatever the inherited setter holds.
                return ActionPositionSelection.Target;
            }
        }

        private readonly WeaponAttributes mWeaponAttributes;
        private readonly Reference<ActionProviderBase> mActionExecutedByAOE;
    }

    /// <summary>
    /// Runs the referenced action on the entities inside the area, centred where ImpactLocation
    /// selects.
    /// </summary>
    [AttributeType]
    public class AreaOfEffectActionProvider : ActionProviderBase
    {
        [PropertyMetadata(true, "Action To Execute", "Action", "The action to run on all entities within the AOE area.")]
        public virtual Reference<ActionProviderBase> ActionToExecute
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mActionToExecute;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mActionToExecute = value;
            }
        }

        [PropertyMetadata(true, "Area of Effect", "Area", "Area of effect attributes for the action.")]
        public virtual Reference<AreaOfEffectAttributes> AreaOfEffect
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mAreaOfEffect;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mAreaOfEffect = value;
            }
        }

        /// <summary>
        /// The weapon subclass fixes this to Target.
        /// </summary>
        [PropertyMetadata(true, "Impact Location", "Area", "The location where the epicenter of the area of effect will be.")]
        public virtual ActionPositionSelection ImpactLocation
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return mImpactLocation;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mImpactLocation = value;
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AreaOfEffectActionProvider()
        {
            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            // The properties are read through their virtual getters, so weapon overrides are used.
            return new AreaOfEffectAction(this);
        }

        /// <summary>
        /// Not read by the weapon subclass's getters, which return other values.
        /// </summary>
        private Reference<ActionProviderBase> mActionToExecute;
        private Reference<AreaOfEffectAttributes> mAreaOfEffect;
        private ActionPositionSelection mImpactLocation;
    }
}
