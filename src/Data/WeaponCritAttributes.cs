using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// This is the definition for a weapon crit.
	/// </summary>
	[AttributeType(AssetBundle = BundleDatabase.Gameplay, OverridesAreNotAllowed = true)]
	public class WeaponCritAttributes : ObjectBase
	{
		/// <summary>
		/// Chance this crit occurs per bullet
		/// </summary>
		[ValueRange(MinValue = 0, MaxValue = 1)]
		[PropertyMetadata(true, "Crit Chance", "Attack", "The value of damage or healing the weapon critical chance per bullet")]
		public Real CritChance { get; set; }

		/// <summary>
		/// Damage or healing multipler applied when a critical occurs
		/// </summary>
		[ValueRange(MinValue = 0)]
		[PropertyMetadata(true, "Crit Damage Multiplier", "Attack", "The value of damage or healing the weapon critical damage multiplier per chance")]
		public Real CritMultiplier { get; set; }

		/// <summary>
		/// Reference to an FX to spawn when this crit event happens
		/// </summary>
		[PropertyMetadata(true, "FX Asset", "Bound FX", "The FX to spawn for this FX type")]
		[StreamableAssetTypeProperty(AssetBundleSubPath = "fx")]
		public StreamableAssetDescriptor FXAsset { get; set; }
	}
}
