using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation.Data
{
	[AttributeType(AssetBundle = BundleDatabase.Shared, OverridesAreNotAllowed = true)]
	public sealed class FeatureFlagAttributes : ObjectBase
	{
		[PropertyMetadata(true, "Available", "", "")]
		public bool Available { get; set; }

		/// <summary>
		/// This overload converts the reference to its object and hands it to the other overload,
		/// so an empty reference is treated as a missing flag.
		/// </summary>
		public static bool CheckAvailable(Reference<FeatureFlagAttributes> flagRef)
		{
			return CheckAvailable((FeatureFlagAttributes)flagRef);
		}

		/// <summary>
		/// If no flag is present, the feature counts as available; only a flag that exists with
		/// Available set to false turns the feature off.
		/// </summary>
		public static bool CheckAvailable(FeatureFlagAttributes flag)
		{
			// if the flag is missing, the feature is considered available by default.
			return flag == null || flag.Available;
		}
	}
}
