/*
 * Holds the data for one upgrade tier: the tech that stands for it, which tech tree owns that
 * tech, the triggers to run on tier events, and its tier level. TierTechProcessor walks arrays of
 * these to find an entity's current tier and compares their TierLevel values to decide between
 * upgrade and downgrade.
 */
namespace Carbon.Simulation
{
	using Carbon.Attributes;
	using Carbon.Core;
	using Carbon.Core.DataStructures;
	using Carbon.Core.Events;
	using Carbon.Core.Profiling;
	using Carbon.Core.Reflection.Fields;
	using Carbon.Core.Reflection.Types;
	using Carbon.Core.Utility;
	using LitJson;
	using System.Runtime.CompilerServices;

	public sealed partial class TierTech
	{
		private Reference<Simulation.Data.TechAttributes> mTech;
		private TechOwner mTechOwner;
		private EventTriggerCollection<TierTechEventID, TierTechSimEventTrigger> mEventTriggers;
		private int mTierLevel;

		public static readonly TierTech Default;

		/// <summary>
		/// The fallback tier is level zero and names no tech.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static TierTech()
		{
			// TierTechProcessor starts its search for the highest satisfied tier from this
			// instance and resets a tier to it on a completed removal. mTech gets a fresh
			// Reference, so CommanderOwnershipChangedEventHandler can read Default.Tech.Value
			// without a null Tech.
			Default = new TierTech { mTech = new Reference<Simulation.Data.TechAttributes>() };
		}

		[PropertyMetadata(true, "Tech", "Upgrades", "Which tech represents this upgrade")]
		[RequiredReference]
		public Reference<Simulation.Data.TechAttributes> Tech
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mTech;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				mTech = value;
			}
		}
		
		/// <summary>
		/// Picks the tech tree that GetHighestSatisfiedTierTech checks for this tier: the
		/// commander's tree for TechOwner.Commander, otherwise the entity's own tree.
		/// </summary>
		[PropertyMetadata(true, "Tech owner", "Upgrades", "The owner of the tech")]
		public TechOwner TechOwner
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mTechOwner;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				mTechOwner = value;
			}
		}

		/// <summary>
		/// Never read from or written to JSON, so the level comes from code that sets it. Checksums
		/// and upgrade comparisons read it.
		/// </summary>
		[DirectCopyOnMigration]
		[PropertyMetadata(false, "", "", "")]
		[JsonIgnore(JsonIgnore.Always)]
		public int TierLevel
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mTierLevel;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				mTierLevel = value;
			}
		}

		/// <summary>
		/// May be null, in which case ExecuteTriggers runs nothing. Each trigger fires only for the
		/// TierTechEventID it names.
		/// </summary>
		[PropertyMetadata(true, "Event Triggers", "Triggers", "The action to trigger in response to tier tech events")]
		public EventTriggerCollection<TierTechEventID, TierTechSimEventTrigger> EventTriggers {

			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return mEventTriggers;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				mEventTriggers = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetEventTriggerID()
		{
			CarbonProfiler.BeginSample("TierTech.SetEventTriggerID");

			if(EventTriggers == null)
			{
				CarbonProfiler.EndSample();
				return;
			}

			CarbonProfiler.EndSample();
		}
	}
}
