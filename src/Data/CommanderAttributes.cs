/*
 * Blueprint element that describes a commander. It holds a faction reference, short and full
 * display names, portrait and illustration assets, a keyed collection of portrait animations, and
 * references to info view data, an experience inventory and an entity registry for the commander
 * panel. It contains no logic. Every property carries PropertyMetadata with its name, group and
 * description strings, and a few carry extra validation or asset attributes.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.BufferedMods;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
	[AttributeType]
	public sealed class CommanderAttributes : EntityBlueprintElement
	{
		/// <summary>
		/// The only reference in this class marked RequiredReference; the info view, experience
		/// inventory and entity registry references have no such attribute.
		/// </summary>
		[RequiredReference]
		[PropertyMetadata(true, "Faction", "Commander", "The faction assigned to the Commander")]
		public Reference<FactionAttributes> Faction
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		/// <summary>
		/// Typed as a plain ObjectBase reference, so this property enforces no specific UI
		/// attributes type.
		/// </summary>
		[PropertyMetadata(true, "Info View Attributes", "Presentation", "The UI display attributes for this commander (e.g. Name, Description, Icon)")]
		public Reference<ObjectBase> InfoViewAttributes
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}
		/// <summary>
		/// RequiredString applies to the short name only; CommanderFullName below carries no such
		/// attribute.
		/// </summary>
		[RequiredString]
		[PropertyMetadata(true, "Commander Display Name", "UI", "The short-form commander name.")]
		public string CommanderDisplayName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}
		[PropertyMetadata(true, "Commander Full Name", "UI", "The full name of the commander.")]
		public string CommanderFullName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[PropertyMetadata(true, "Experience Inventory", "UI", "The inventory to use when displaying Experience.")]
		public Reference<InventoryAttributes> ExperienceInventory
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		/// <summary>
		/// StreamableAssetTypeProperty sets AssetBundleSubPath to ui. The illustration below uses
		/// the same sub-path.
		/// </summary>
		[PropertyMetadata(true, "Commander Portrait", "UI", "The commander portrait for display in the HUD.")]
		[StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
		public StreamableAssetDescriptor CommanderPortrait
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[PropertyMetadata(true, "Commander Illustration", "UI", "The commander splash asset.")]
		[StreamableAssetTypeProperty(AssetBundleSubPath = "ui")]
		public StreamableAssetDescriptor CommanderIllustration
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[PropertyMetadata(true, "Portrait Animations", "UI", "The portrait animations for this Commander.")]
		public PortraitAnimationKeyedCollection PortraitAnimations
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[PropertyMetadata(true, "Commander Display Entity Registry", "UI", "Which entity registry to display on the commander panel if the commander has one.")]
		public Reference<EntityRegistryKeyAttributes> CommanderDisplayEntityRegistry
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		/// <summary>
		/// Sets nothing, so every property keeps its default value until assigned.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public CommanderAttributes()
		{
		}
	}
} // namespace Carbon.Simulation.Data
