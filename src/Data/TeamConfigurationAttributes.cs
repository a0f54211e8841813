using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

namespace Carbon.Simulation.Data
{
	/// <summary>
	/// CommanderSlots begins empty with room for 3 entries, which sets capacity only and does not
	/// fill any slots.
	/// </summary>
	public sealed class TeamData
	{
		[PropertyMetadata( true, "Commander Slots", "Team", "Which commander slots belong to this team" )]
		public Collection<int> CommanderSlots { get; set; }

		public TeamData()
		{
			CommanderSlots = new Collection<int>( 3 );
		}
	}

	[AttributeType( AssetBundle = BundleDatabase.Shared, OverridesAreNotAllowed = true )]
	public sealed class TeamConfigurationAttributes : ObjectBase
	{
		// These are variables we make available in Lua. Don't modify them if you aren't sure
		// what you're doing
		public const string kTeamCountScriptVariableName = "teamCount";
		/// <summary>
		/// These names are exposed to scripts, so renaming either one breaks every script that
		/// reads it.
		/// </summary>
		public const string kPlayerCountScriptVariableName = "playerCount";

		/// <summary>
		/// Teams starts as a shared empty array rather than null, which lets PlayerCount and
		/// TeamCount safely return 0 for a configuration that has not been filled in.
		/// </summary>
		[PropertyMetadata( true, "Teams", "Team", "The teams in this map. Every team will have hostile diplomacy against each other but allied in between them" )]
		public TeamData[] Teams { get; set; }

		[PropertyMetadata(true, "Display Name", "", "")]
		public string DisplayName { get; set; }

		// This cannot be an actual declared member anymore as the serialization path
		// is currently set up to include all fields.
		public int PlayerCount
		{
			get
			{
				// The player count is the total number of commander slots across all teams. For
				// example, teams with 2 and 3 slots give 5. It is computed fresh on every read.
				int totalCount = 0;

				for (int i = 0; i < Teams.Length; i++)
				{
					totalCount += Teams[i].CommanderSlots.Count;
				}

				return totalCount;
			}
		}

		// This cannot be an actual declared member anymore as the serialization path
		// is currently set up to include all fields.
		public int TeamCount
		{
			get { return Teams.Length; }
		}

		public TeamConfigurationAttributes()
		{
			Teams = Carbon.Core.Collections.EmptyArray<TeamData>.Empty;
		}
	}
}
