/*
 * Keeps one pooled resource amount between a lower bound, MinimumAmount, and an upper bound,
 * ActiveCap, taken from its capacity attributes. OnReserve must run each time an instance is
 * handed out, because it loads the attributes, picks the active cap and zeroes the amount and the
 * minimum. AddAmount and RemoveAmount go through ModifyAmount, which clamps to both bounds and
 * reports the change actually made. SetCurrentAmount and GetCappedAmount apply only the upper
 * bound, and OverrideCurrentAmount writes with no bound at all. Callers keep the reference count
 * through the increment, decrement and clear methods, and Release only decrements it.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Scripting.Lua;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// A general-purpose container for an absolute amount and cap on an unbounded int64 type.
    /// </summary>
    public class Inventory
        : IReleasable
    {
        /// <summary>
        /// Zero. OnReserve resets MinimumAmount to it, and PercentFull returns it when the cap it
        /// would divide by is zero.
        /// </summary>
        public static readonly Real kDefaultMinimumAmount = Real.Zero;

        #region Data/Attributes
        /// <summary>
        /// Replaced on every OnReserve; the flags, the hard cap, Maximum and the Inventory key used
        /// below are all read from it.
        /// </summary>
        private InventoryCapacityAttributes mInventoryAttributes;
        public InventoryCapacityAttributes Attributes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mInventoryAttributes; }
        }

        /// <summary>
        /// Changed only through IncrementReferences, DecrementReferences, ClearReferences and
        /// Release; OnReserve leaves it as it was.
        /// </summary>
        private int mReferenceCount;
        public int ReferenceCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mReferenceCount; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mReferenceCount = value; }
        }

        public bool HasUnlimitedCapacity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mInventoryAttributes.HasUnlimitedCapacity; }
        }

        public bool AllowOvercapacity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mInventoryAttributes.AllowOvercapacity; }
        }

        private Real mCurrentAmount;
        public Real CurrentAmount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mCurrentAmount; }
        }

        /// <summary>
        /// Whole-number view of CurrentAmount through Real's explicit int conversion, marked for
        /// LuaExport.
        /// </summary>
        [LuaExport]
        public int CurrentAmountInt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (int)mCurrentAmount; }
        }

        /// <summary>
        /// StoreProcessor reads this when it applies Append and Remove transactions; OnReserve does
        /// not reset it, so a reused instance keeps the last mode set.
        /// </summary>
        private TransactionHandlingMode mTransactionHandlingMode;

        public TransactionHandlingMode TransactionHandlingMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mTransactionHandlingMode; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mTransactionHandlingMode = value; }
        }

        public Real AbsoluteCap
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mInventoryAttributes.CapacityHardCap; }
        }
        #endregion

        #region Cap and CurrentAmount Accessors, Helpers
        /// <summary>
        /// The upper bound that ModifyAmount, SetCurrentAmount and GetCappedAmount enforce whenever
        /// capacity is not unlimited.
        /// </summary>
        private Real mActiveCap;

        /// <summary>
        /// If this inventory has unlimited capacity or allows overcapacity, then this will be set to a very large
        /// value.
        /// </summary>
        public Real ActiveCap
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mActiveCap; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                mActiveCap = value;
                // Recomputed on every write through this setter; assigning mActiveCap directly
                // would leave ActiveCapReachedAbsolute stale.
                mActiveCapReachedAbsolute = mActiveCap == AbsoluteCap;
            }
        }

        [LuaExport]
        public int ActiveCapInt
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (int)mActiveCap; }
        }

        /// <summary>
        /// True when the active cap equals the hard cap, as it does after OnReserve for an
        /// inventory with unlimited capacity or overcapacity allowed.
        /// </summary>
        private bool mActiveCapReachedAbsolute;
        public bool ActiveCapReachedAbsolute
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mActiveCapReachedAbsolute; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void IncrementReferences()
        {
            ReferenceCount++;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DecrementReferences()
        {
            ReferenceCount--;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearReferences()
        {
            ReferenceCount = 0;
        }

        private Real mMinimumAmount;

        public Real MinimumAmount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mMinimumAmount; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mMinimumAmount = value; }
        }

        /// <summary>
        /// Tests against zero, not against MinimumAmount, so an inventory sitting at a positive
        /// minimum is not empty.
        /// </summary>
        public bool IsEmpty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mCurrentAmount <= Real.Zero; }
        }

        public Real PercentFull
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // With unlimited capacity or overcapacity the fraction is taken against the hard
                // cap, otherwise against the active cap: 30 held with an active cap of 120 gives
                // 0.25. An amount above the cap gives a value over 1.
                Real cap = HasUnlimitedCapacity || AllowOvercapacity
                    ? AbsoluteCap
                    : mActiveCap;

                // A zero cap would divide by zero, so kDefaultMinimumAmount is reported instead.
                return cap == Real.Zero
                    ? kDefaultMinimumAmount
                    : mCurrentAmount / cap;
            }
        }

        /// <summary>
        /// Returns the change actually applied after clamping, which can differ from amount or be
        /// zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real AddAmount(Real amount)
        {
            if (amount == Real.Zero)
            {
                return Real.Zero;
            }

            return ModifyAmount(amount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real AddAmount(int amount)
        {
            if (amount == 0)
            {
                return Real.Zero;
            }

            return ModifyAmount(amount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real RemoveAmount(Real amount)
        {
            if (amount == Real.Zero)
            {
                return Real.Zero;
            }

            // The removal goes in as a negative change and the result is negated back to a
            // positive amount removed. With 10 held and a minimum of 0, RemoveAmount(15) clamps to
            // 0 and returns 10.
            return -ModifyAmount(-amount);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real RemoveAmount(int amount)
        {
            if (amount == 0)
            {
                return Real.Zero;
            }

            return -ModifyAmount(-amount);
        }

        /// <summary>
        /// Sets the inventory amount, subject to the caps configured.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCurrentAmount(Real amount)
        {
            // Only the upper bound applies here; an amount below MinimumAmount is stored as given.
            mCurrentAmount = GetCappedAmount(amount);
        }

        /// <summary>
        /// Sets the inventory amount, ignoring configured caps.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OverrideCurrentAmount(Real amount)
        {
            // No clamping at all. StoreProcessor uses this for Append and Remove, so CurrentAmount
            // can end up outside the MinimumAmount to ActiveCap range.
            mCurrentAmount = amount;
        }

        /// <summary>
        /// Splits currentAmount into the part that fits under the active cap and the excess: with a
        /// cap of 100, an input of 130 returns 100 and sets residual to 30. With unlimited capacity
        /// or an amount within the cap, residual stays zero. No lower bound is applied.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real GetCappedAmount(Real currentAmount, out Real residual)
        {
            residual = Real.Zero;

            if (HasUnlimitedCapacity || currentAmount <= mActiveCap)
            {
                return currentAmount;
            }

            if (currentAmount > mActiveCap)
            {
                residual = currentAmount - mActiveCap;
            }

            return mActiveCap;
        }

        /// <summary>
        /// The same clamp without reporting the excess; SetCurrentAmount relies on it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Real GetCappedAmount(Real currentAmount)
        {
            if (HasUnlimitedCapacity || currentAmount <= mActiveCap)
            {
                return currentAmount;
            }

            return mActiveCap;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Real ModifyAmount(Real amount)
        {
            if (amount == Real.Zero)
            {
                return Real.Zero;
            }

            // Kept so the returned delta reflects the clamp rather than the requested amount.
            Real originalAmount = mCurrentAmount;
            Real resultAmount = mCurrentAmount + amount;
            Real capped;

            // Unlimited capacity skips the upper bound only; the minimum still applies.
            if (HasUnlimitedCapacity)
            {
                capped = resultAmount < mMinimumAmount ? mMinimumAmount : resultAmount;
            }
            else if (resultAmount > mActiveCap)
            {
                // The cap check comes first, so an inventory already over its cap through
                // OverrideCurrentAmount is pulled down to it even by a small removal: 150 held, a
                // cap of 100 and an amount of -10 give 100 and a delta of -50.
                capped = mActiveCap;
            }
            else if (resultAmount < mMinimumAmount)
            {
                capped = mMinimumAmount;
            }
            else
            {
                capped = resultAmount;
            }

            mCurrentAmount = capped;

            Real delta = mCurrentAmount - originalAmount;
            return delta;
        }
        #endregion

        /// <summary>
        /// True when some of this inventory's resource can be taken toward the amount asked: the
        /// resource is this inventory's, the amount is positive and more than the minimum is held.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanTakeResource(InventoryAttributes resource, Real amount)
        {
            // Only the current amount is compared with the minimum, not with amount, so the result
            // is true even when amount exceeds what lies above the minimum.
            return resource == mInventoryAttributes.Inventory.Target && amount > Real.Zero && mCurrentAmount > mMinimumAmount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnReserve(InventoryCapacityAttributes inventoryAttributes)
        {
            mInventoryAttributes = inventoryAttributes;
            // Set through the property so that ActiveCapReachedAbsolute is recomputed. It starts
            // as the hard cap, which is what unlimited or overcapacity inventories keep.
            ActiveCap = AbsoluteCap;

            if (!inventoryAttributes.HasUnlimitedCapacity && !inventoryAttributes.AllowOvercapacity)
            {
                // If neither flag is set, we are limited to the configured Maximum amount.
                ActiveCap = inventoryAttributes.Maximum;
            }

            mMinimumAmount = kDefaultMinimumAmount;
            // A reused inventory starts empty; StoreProcessor then applies the starting amount
            // through SetCurrentAmount.
            mCurrentAmount = Real.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            // Only lowers the reference count; the instance goes back to its pool through
            // InventoryManager.ReleaseInventory.
            this.DecrementReferences();
        }
    }
}
