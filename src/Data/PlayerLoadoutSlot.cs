using Carbon.Attributes;
using Carbon.Network;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Pipeline;

namespace Carbon.Simulation.Data
{
	// In tech tree sense of a loadout, this represents the entire loadout.
	// Level 2 - A full loadout of all players.

	public struct PlayerLoadoutSlot
	{
		/// <summary>
		/// Marks a slot that no join has claimed.
		/// </summary>
		public const int kInvalidJoinIndex = -1;
		/// <summary>
		/// One loadout per possible player ID, so the roster can never exceed enum_PlayerID.kMax
		/// slots.
		/// </summary>
		public static readonly int kMaxPlayerLoadouts = enum_PlayerID.kMax;
		public const bool kDefaultRandomCommanderSelection = true;
		public static readonly PlayerLoadoutSlot kDefaultPlayerLoadout;

		public int SlotID;										// index display of the loadout in the roster
		public string Name;										// name of the player
		public NetworkPlayerID NetworkPlayerID;					// network id for this item
		public string MetagameSerializedData;					// the given meta game save data for this player
		public PlayerType PlayerType;							// human or ai
		public int[] AlliedPlayerIndices;						// player indicies that are allied
		public int[] HostilePlayerIndices;						// player indicies that are hostile
		public PlayerLoadoutRoster Roster;						// everything assigned to this player
		public bool RandomCommanderSelection;					// did this player random his commander
		public bool Ready;                                      // is this player ready

		/// <summary>
		/// All three Empty* factories differ only in PlayerType; each starts unnamed, off the
		/// network, with no allies or hostiles and a fresh roster.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static PlayerLoadoutSlot EmptyAILoadout(int slotID)
		{
			return new PlayerLoadoutSlot(
				string.Empty,
				slotID,
				NetworkPlayerID.Invalid,
				null,
				PlayerType.AI,
				null,
				null,
				new PlayerLoadoutRoster(),
				kDefaultRandomCommanderSelection);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static PlayerLoadoutSlot EmptyPlayerLoadout(int slotID)
		{
			return new PlayerLoadoutSlot(
				string.Empty,
				slotID,
				NetworkPlayerID.Invalid,
				null,
				PlayerType.Human,
				null,
				null,
				new PlayerLoadoutRoster(),
				kDefaultRandomCommanderSelection);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static PlayerLoadoutSlot EmptyObserverLoadout(int slotID)
		{
			return new PlayerLoadoutSlot(
				string.Empty,
				slotID,
				NetworkPlayerID.Invalid,
				null,
				PlayerType.Observer,
				null,
				null,
				new PlayerLoadoutRoster(),
				kDefaultRandomCommanderSelection);
		}

		public string LocalizedName
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
		}

		/// <summary>
		/// Ready always starts false. A passed roster is reused but cleared, so the caller's roster
		/// loses its contents; null gets a new roster, so Roster is never null afterwards.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public PlayerLoadoutSlot(string name, int slotID, NetworkPlayerID networkPlayerID, string metagame, PlayerType playerType, int[] alliedPlayerIndices, int[] hostilePlayerIndices, PlayerLoadoutRoster roster, bool randomCommander = kDefaultRandomCommanderSelection)
		{
			// setup data
			this.SlotID = slotID;
			this.Name = name;
			this.NetworkPlayerID = networkPlayerID;
			this.MetagameSerializedData = metagame;
			this.PlayerType = playerType;
			this.AlliedPlayerIndices = alliedPlayerIndices;
			this.HostilePlayerIndices = hostilePlayerIndices;
			this.Roster = roster;
			this.RandomCommanderSelection = randomCommander;
			this.Ready = false;

			// clean up the list
			if (this.Roster == null)
			{
				// there needs to be a roster
				this.Roster = new PlayerLoadoutRoster();
			}
			else
			{
				// clean up the roster
				this.Roster.ClearRoster();
			}

			// set localized name
			this.LocalizedName = LocalizationService.GetEvaluator(null).Evaluate(this.Name);
		}
		/// <summary>
		/// A slot with an invalid network ID counts as local on every machine, since single player
		/// never assigns one. On a client only the matching ID is local.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsLocal(bool isHost)
		{
			// multiplayer
			if (this.NetworkPlayerID.IsValid())
			{
				// client
				if (!isHost)
				{
					// check for the right ids
					if (this.NetworkPlayerID == NetworkManager.Instance.LocalPlayer.NetworkPlayerID)
					{
						return true;
					}
				}
				else
				{
					// check for invalid ids, the client might not have been assigned an id yet
					if (this.NetworkPlayerID == NetworkPlayerID.Invalid || this.NetworkPlayerID == NetworkManager.Instance.LocalPlayer.NetworkPlayerID)
					{
						return true;
					}
				}
			}
			else
			{
				// it's local we never reset the network id to invalid in single player
				return true;
			}
			return false;
		}
	}
}
