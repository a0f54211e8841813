#region Using Directives

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Network;
using Carbon.Simulation.Data;

#endregion // Using Directives

namespace Carbon.Simulation
{
    /// <summary>
    /// Pooled component holding per-player data: attributes, team, slot, network identity, name and
    /// player type.
    /// </summary>
    public sealed class Commander<TEntity> : PooledComponentBase<TEntity, Commander<TEntity>>
        where TEntity : EntityType
    {
        /// <summary>
        /// Readonly, so the set instance lives as long as the pooled commander; Reset does not
        /// clear it.
        /// </summary>
        public readonly HashSet<Entity<TEntity>>    FlagshipEntities;

        [MethodImpl( MethodImplOptions.NoInlining )]
        public Commander()
        {
            FlagshipEntities = new HashSet<Entity<TEntity>>();
        }

        /// <summary>
        /// Gets and sets the attributes that define this Commander. Shareable between Commanders.
        /// </summary>
        public CommanderAttributes                  Attributes
        {
            get
            {
                return mAttributes;
            }

            private set
            {
                mAttributes = value;
            }
        }

        /// <summary>
        /// Gets and sets the Attributes describing the team this commander is on.
        /// </summary>
        public TeamAttributes                       Team
        {
            get
            {
                return mTeam;
            }

            set
            {
                mTeam = value;
            }
        }

        /// <summary>
        /// The SlotID serves to uniquely identify a specific Entity across Match objects.
        /// For instance, slot 2 in two different matches will contain the same
        /// people but different Entity objects.
        /// </summary>
        public int                                  SlotID
        {
            get
            {
                return mSlotID;
            }

            set
            {
                mSlotID = value;
            }
        }


        public NetworkPlayerID                      NetworkID
        {
            get
            {
                return mNetworkID;
            }

            set
            {
                mNetworkID = value;
            }
        }

        public string                               PlayerName
        {
            get
            {
                return mPlayerName;
            }

            set
            {
                mPlayerName = value;
            }
        }
        /// <summary>
        /// Only the private setter writes this name, and only Reset touches the backing field,
        /// where it sets it to null.
        /// </summary>
        public string CompositeCommanderPlayerName
        {
            get
            {
                return mCompositeCommanderName;
            }

            private set
            {
                mCompositeCommanderName = value;
            }
        }

        /// <summary>
        /// Gets and sets if the entity controlled by this commander survives when
        /// this commander is eliminated.
        /// </summary>
        public bool                                 EliminationIndependent
        {
            get
            {
                return mEliminationIndepende;
            }

            set
            {
                mEliminationIndepende = value;
            }
        }

        /// <summary>
        /// Gets and sets the flag signifying if the player is controlled by a human or AI.
        /// </summary>
        public PlayerType                           PlayerType
        {
            get
            {
                return mPlayerType;
            }

            set
            {
                mPlayerType = value;
            }
        }


        /// <summary>
        /// Public field rather than a property; nothing in this class resets it on release.
        /// </summary>
        public ParticipationStatus                  CurrentParticipationStatus;


        /// <summary>
        /// Composite format: a player name with the commander name in brackets, for example
        /// "Alice(Scout)".
        /// </summary>
        const string    kCompositeNameFormat = "{0}({1})";

        /// <summary>
        /// Marks a commander without a slot; Reset leaves mSlotID unchanged, so whoever reuses a
        /// commander must set the slot again.
        /// </summary>
        public const int kInvalidSlotID = -1;

        CommanderAttributes mAttributes;
        TeamAttributes      mTeam;
        int                 mSlotID;
        NetworkPlayerID     mNetworkID;
        string              mCompositeCommanderName;
        bool                mEliminationIndepende;
        PlayerType          mPlayerType;
        string              mPlayerName;


        [MethodImpl( MethodImplOptions.NoInlining )]
        public static Commander<TEntity> Reserve( CommanderAttributes commanderAttributes )
        {
            Commander<TEntity> commander = Reserve();
            commander.Initialize( commanderAttributes );
            return commander;
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        void Initialize( CommanderAttributes commanderAttributes )
        {
            Attributes =   commanderAttributes;
        }


        /// <summary>
        /// Restores the pooled defaults. Team, slot, elimination independence and participation
        /// status are not reset here, so they keep their old values across reuse.
        /// </summary>
        [MethodImpl( MethodImplOptions.NoInlining )]
        void Reset()
        {
            NetworkID =                     NetworkPlayerID.Nobody;
            PlayerName =                    null;
            Attributes =                    null;
            mCompositeCommanderName =       null;
            // A recycled commander defaults to Human until the caller sets PlayerType again.
            mPlayerType =                   PlayerType.Human;
        }

        /// <summary>
        /// The id of the commander's own entity, set when the commander is made.
        /// </summary>
        public int                                  EntityID;

        /// <summary>
        /// The kind of group the commander leads for the AI: its army.
        /// </summary>
        public AICommanderAttributes.AIGroupType   Type = AICommanderAttributes.AIGroupType.ArmyGroup;

        /// <summary>
        /// The commander's team number: its team's index plus one (0 for no team).
        /// </summary>
        public int                                  TeamId
        {
            [MethodImpl( MethodImplOptions.NoInlining )]
            get { return Team == null ? 0 : Team.TeamIndex + 1; }
        }

        [MethodImpl( MethodImplOptions.NoInlining )]
        public int GetChecksum()
        {
            int checksum = 0;
            checksum ^= Attributes.GetChecksum();
            // NetworkID is hashed with GetHashCode, so the result depends on that type's hash
            // staying stable wherever checksums are compared.
            checksum += NetworkID.GetHashCode();
            checksum ^= SlotID;
            checksum ^= PlayerName.GetChecksum();
            checksum += PlayerType.GetValueOrNullChecksum();
            return checksum;
        }


        [MethodImpl( MethodImplOptions.NoInlining )]
        protected override void OnPoolObjectReleased()
        {
            // Release goes through Reset so a reused commander starts from the pooled defaults.
            Reset();
        }
    }
}
