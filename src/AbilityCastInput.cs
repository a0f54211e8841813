using System;
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using JetBrains.Annotations;


namespace Carbon.Simulation
{
	/// <summary>
	/// A POCO made up of containers that store necessary data for the process of
	/// ability casting. More concretely, it stores targeting information,
	/// known as "intent" in the code, and associated resources that should be
	/// deducted, known as "costs" in the code.
	/// </summary>
	public class AbilityCastInput : IEquatable<AbilityCastInput>
	{
		/// <summary>
		/// What the ability is asked to do with this input when it next reads it: Begin a cast,
		/// End one, or nothing.
		/// </summary>
		public enum InputAction
		{
			None,
			Begin,
			End,
		}

		/// <summary>
		/// How an ability reads its input, taken from its attributes when the ability is
		/// reserved: whether it takes cast input at all (passive abilities do not), and whether a
		/// used input stays for the next cast (sticky recast, the target locked).
		/// </summary>
		public struct Configuration
		{
			public bool UseInput;
			public bool StickyRecast;
		}

		private bool mIsValid;
		private Configuration mConfiguration;
		private string mDebugLabel;
		/// <summary>
		/// Set once UseInput has handed out the Begin of a valid input; Clear resets it.
		/// </summary>
		private bool mInputUsed;
		
		/// <summary>
		///	A collection of explicit targets that were set beforehand and should be
		/// honored by the ability when cast.
		/// </summary>
		public readonly Collection<Target<Sim>> Targets;
		private bool mManualInput;
		
		/// <summary>
		/// Investments into the associated ability, each of which are
		/// associated with a purchaseable inventory good.
		/// </summary>
		public readonly Collection<InventoryInvoice<Sim>> ActivationInvoices;
		
		private Entity<Sim> mIssuingCommander;
		private ID<IAbilityOrderID> mAbilityOrderID;

		public AbilityCastInput()
		{
			Targets = new Collection<Target<Sim>>(AbilityOrderBase.kMaxTargetsPerAbilityOrder);
			ActivationInvoices = new Collection<InventoryInvoice<Sim>>();
		}

		/// <summary>
		/// Whether or not this object is valid. Valid instances are objects that
		/// have been successfully filled with data, signalling that the ability
		/// cast may proceed.
		/// </summary>
		public bool IsValid
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mIsValid;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				mIsValid = value;
			}
		}
		
		/// <summary>
		/// Whether or not this data was constructed from a manual user input,
		/// such as from a button press or hotkey press to trigger the activation
		/// of the ability.
		/// </summary>
		public bool ManualInput
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mManualInput;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				mManualInput = value;
			}
		}
		
		/// <summary>
		/// The commander that issued the ability, if any.
		/// </summary>
		public Entity<Sim> IssuingCommander
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mIssuingCommander;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				mIssuingCommander = value;
			}
		}
		
		/// <summary>
		/// The identifier of the ability order that triggered this cast.
		/// </summary>
		public ID<IAbilityOrderID> AbilityOrderID
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mAbilityOrderID;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			private set
			{
				mAbilityOrderID = value;
			}
		}

		/// <summary>
		/// Sets how the ability reads this input; the label names the input in logs.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Configure(Configuration configuration, string debugLabel)
		{
			mConfiguration = configuration;
			mDebugLabel = debugLabel;
		}

		/// <summary>
		/// Marks the filled input as valid: its targets and invoices have been checked, and the
		/// ability may cast with it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void MarkValid()
		{
			IsValid = true;
		}

		/// <summary>
		/// Reads the pending input: a valid input gives Begin once (every time while sticky recast
		/// keeps it), an ability that takes no input or has no valid input gets None.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public InputAction UseInput()
		{
			if (!mConfiguration.UseInput || !IsValid || mInputUsed)
			{
				return InputAction.None;
			}

			// Without sticky recast the input is used up by this cast.
			mInputUsed = !mConfiguration.StickyRecast;
			return InputAction.Begin;
		}

		/// <summary>
		/// Initialize this input with data.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Setup(Collection<Target<Sim>> targets, Collection<InventoryInvoice<Sim>> originalInvoices, Entity<Sim> issuingCommander, ID<IAbilityOrderID> abilityOrderID, bool manualInput=true)
		{
			// Targets and invoices are appended, not replaced, so Clear must be called before
			// reusing an instance or earlier entries remain.
			Targets.AddRange(targets);
			// Each original invoice is copied into a fresh pooled invoice with its own costs.
			InventoryInvoice<Sim>.Copy(ActivationInvoices, originalInvoices);
			ManualInput = manualInput;
			// IsValid is left untouched here, unlike the copying overload, which takes it from the
			// other input.
			mIssuingCommander = issuingCommander;
			mAbilityOrderID = abilityOrderID;
		}

		/// <summary>
		/// Copy data over from another ability cast input object.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Setup(AbilityCastInput other)
		{
			// Each source invoice gets its own pooled invoice here, so Clear on this input
			// releases only the invoices it owns.
			IsValid = other.IsValid;
			Targets.AddRange(other.Targets);
			InventoryInvoice<Sim>.Copy(ActivationInvoices, other.ActivationInvoices);
			ManualInput = other.ManualInput;
			mIssuingCommander = other.IssuingCommander;
			mAbilityOrderID = other.AbilityOrderID;
		}

		/// <summary>
		/// Clear all data.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Clear()
		{
			IsValid = default(bool);
			mInputUsed = default(bool);
			// Invoices are released back to their pool before the collection is cleared; clearing
			// first would lose the references and the pooled invoices would never be returned.
			InventoryInvoice<Sim>.Release(ActivationInvoices);
			Targets.Clear();
			ManualInput = default(bool);
			mIssuingCommander = default(Entity<Sim>);
			mAbilityOrderID = default(ID<IAbilityOrderID>);
		}

		/// <summary>
		/// Get context-dependent checksum.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public int GetChecksum()
		{
			unchecked
			{
				// Fields are folded in the same order Equals compares them, using the factor 31;
				// unchecked lets the product wrap instead of throwing on overflow.
				int checksum = IsValid.GetChecksum();
				for(int i = 0, iend = Targets.Count; i < iend; ++i)
				{
					checksum = checksum*31 + Targets[i].GetChecksum();
				}
				for(int i = 0, iend = ActivationInvoices.Count; i < iend; ++i)
				{
					checksum = checksum*31 + ActivationInvoices[i].GetChecksum();
				}
				checksum = checksum*31 + ManualInput.GetChecksum();
				// An absent commander adds nothing, so an input without a commander hashes the
				// same as one whose commander term is skipped.
				if(mIssuingCommander != default(Entity<Sim>))
				{
					checksum = checksum*31 + mIssuingCommander.GetChecksum();
				}
				checksum = checksum*31 + mAbilityOrderID.GetChecksum();
				return checksum;
			}
		}

		/// <summary>
		/// Check equality of this object against another.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Equals(AbilityCastInput other)
		{
			if(other == null)
			{
				return false;
			}
			if(IsValid != other.IsValid)
			{
				return false;
			}
			if(Targets.Count != other.Targets.Count)
			{
				return false;
			}
			// Targets are compared position by position, so the same targets in a different order
			// make the inputs unequal.
			for(int i = 0, iend = Targets.Count; i < iend; ++i)
			{
				if(!Targets[i].Equals(other.Targets[i]))
				{
					return false;
				}
			}
			if(ActivationInvoices.Count != other.ActivationInvoices.Count)
			{
				return false;
			}
			for(int i = 0, iend = ActivationInvoices.Count; i < iend; ++i)
			{
				if(!ActivationInvoices[i].Equals(other.ActivationInvoices[i]))
				{
					return false;
				}
			}
			if(ManualInput != other.ManualInput)
			{
				return false;
			}
			if(!mIssuingCommander.Equals(other.IssuingCommander))
			{
				return false;
			}
			if(mAbilityOrderID != other.AbilityOrderID)
			{
				return false;
			}
			return true;
		}
	} // class AbilityCastInput
} // namespace Carbon.Simulation
