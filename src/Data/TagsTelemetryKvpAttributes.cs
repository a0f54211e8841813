using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
	[AttributeType(AssetBundle = BundleDatabase.Gameplay, OverridesAreNotAllowed = true)]
	public class TagsTelemetryKvpAttributes : ObjectBase
	{
		public TagsTelemetryKvpAttributes() : base()
		{
			TagsKvps = new Collection<TelemetryTagKvp>();
		}

		[PropertyMetadata(true, "Tags Kvps", "Tag", "Mapping the telemetry string and TagsAttributes")]
		public Collection<TelemetryTagKvp> TagsKvps { get; set; }

		/// <summary>
		/// An entry with no special faction matches on the tag alone and ends the search straight
		/// away. Faction-specific entries only match when both faction and tag agree, and a later
		/// such match overwrites an earlier one. When nothing matches, the result is an empty
		/// string.
		/// </summary>
		public string GetTelemetryString(Suid factionID, Suid tagsID)
		{
			string telemetrystring = string.Empty;

			foreach (var kvp in TagsKvps)
			{
				// Because of this early break, a generic entry placed before a faction-specific
				// entry for the same tag will hide it. Listing the faction-specific entry first
				// keeps its string, since the generic entry then breaks without assigning over the
				// match.
				if (kvp.SpecialFactionAttr.ReferenceObject == null)
				{
					if (kvp.StructureTagsAttr.ReferenceID != tagsID)
					{
						continue;
					}
					if (telemetrystring.Length != 0)
					{
						break;
					}
					telemetrystring = kvp.TelemetryString;
					break;
				}
				if(kvp.SpecialFactionAttr.ReferenceID == factionID && kvp.StructureTagsAttr.ReferenceID == tagsID)
				{
					telemetrystring = kvp.TelemetryString;
				}
			}

			return telemetrystring;
		}
	}

	/// <summary>
	/// Each entry maps one structure tag set, optionally limited to one faction, to a telemetry
	/// display string.
	/// </summary>
	public struct TelemetryTagKvp
	{
		[PropertyMetadata(true, "Structure Tag", "", "The structure's tag")]
		public Reference<TagsAttributes> StructureTagsAttr { get; set; }

		[PropertyMetadata(true, "Special Faction", "", "Only the special faction has the structure")]
		public Reference<FactionAttributes> SpecialFactionAttr { get; set; }

		[PropertyMetadata(true, "Telemetry String", "", "Telemetry display string")]
		public string TelemetryString { get; set; }
	}
}
