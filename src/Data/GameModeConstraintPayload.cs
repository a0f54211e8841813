/*
 * Validates and names the anchors of a payload game mode. Start anchors use the capturable
 * blueprint and destination anchors use the destination blueprint. Two group checks require at
 * least one start anchor without a team and the same number of destinations for every team.
 * NameEntities then gives every start anchor the same script name and numbers each team's
 * destinations in input order.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Simulation.Data.LevelAttributes;
using System.Collections.Generic;
using System.Linq;

namespace Carbon.Simulation.Data
{
    [AttributeType(false)]
    public class GameModeConstraintPayload : GameModeConstraintEntityBlueprint
    {
        /// <summary>
        /// Placeholder 0 is the 0-based team index and placeholder 1 is the per-team destination
        /// number padded to two digits.
        /// </summary>
        const string kPayloadDestinationScriptNameFormat = "payloadTeam{0}_{1:D2}";
        const string kPayloadStartScriptNameFormat = "payloadStart";

        [RequiredReference]
        [PropertyMetadata(true, "Payload Start Anchor Blueprint", "Misc", "Expected blueprint to set as payload start anchor")]
        public Reference<EntityBlueprint> CapturableAnchorEBP { get; set; }
        [RequiredReference]
        [PropertyMetadata(true, "Payload Destination Anchor Blueprint", "Misc", "Expected blueprint to set as payload destination")]
        public Reference<EntityBlueprint> DestinationAnchorEBP { get; set; }        
        
        protected override void SetupValidation()
        {
            AddGroupValidationLayer(HasCapturablePayloads);
            AddGroupValidationLayer(ArePayloadsSymmetrical);
        }

        /// <summary>
        /// A start anchor counts as capturable only if it uses the capturable blueprint and has no
        /// team, meaning an empty team reference or a TeamIndex of -1.
        /// </summary>
        bool HasCapturablePayloads(Collection<PlaceableEntityDescriptor> payloadAnchors)
        {
            Collection<PlaceableEntityDescriptor> capturablePayloads = new Collection<PlaceableEntityDescriptor>();
            capturablePayloads.AddRange(payloadAnchors.Where(anchor =>
            {
                bool isCapturable = anchor.EntityBlueprint.ReferenceID == CapturableAnchorEBP.ReferenceID;
                bool hasTeam = anchor.Team.IsEmpty() || ((TeamAttributes)anchor.Team).TeamIndex == -1;
                return isCapturable && hasTeam;
            }));

            if(capturablePayloads.Count == 0)
            {
                Fail("No capturable payload start found! This means payloads don't have an anchor to spawn on. At least 1 anchor should not have a team");
            }

            return capturablePayloads.Count > 0;
        }

        /// <summary>
        /// Team 0's destination count sets the reference, and every team must match it. If team 0
        /// has no destinations, the check fails at i = 0. It stops at the first mismatch, and a
        /// team count of zero passes.
        /// </summary>
        bool ArePayloadsSymmetrical(Collection<PlaceableEntityDescriptor> payloadAnchors)
        {
            int teamCount = mTeamsSetup.TeamCount;
            int teamAnchorCount = -1;
            for(int i = 0; i < teamCount; i++)
            {
                int count = payloadAnchors.Where(anchor =>
                {
                    bool areSameBlueprint = anchor.EntityBlueprint.ReferenceID == DestinationAnchorEBP.ReferenceID;
                    bool teamMatches = anchor.Team.IsEmpty() == false && ((TeamAttributes)anchor.Team).TeamIndex == i;
                    return areSameBlueprint && teamMatches;
                }).Count();

                if (i == 0)
                {
                    teamAnchorCount = count;
                }

                if (count != teamAnchorCount || teamAnchorCount == 0)
                {
                    // A count below the reference is reported as missing destinations, and any
                    // other failing case as too many.
                    if (count < teamAnchorCount)
                    {
                        Fail($"Not enough payload destinations for team {i + 1}");
                    }
                    else
                    {
                        Fail($"Team {i + 1} has too many payloads. Payload destinations must be symmetric across teams!");
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Anchors that match neither blueprint keep their existing script name. All start anchors
        /// receive the identical name.
        /// </summary>
        protected override void NameEntities(Collection<PlaceableEntityDescriptor> input)
        {
            Collection<PlaceableEntityDescriptor> startAnchors = new Collection<PlaceableEntityDescriptor>();
            Collection<PlaceableEntityDescriptor> destinationAnchors = new Collection<PlaceableEntityDescriptor>();

            startAnchors.AddRange(input.Where(anchor => anchor.EntityBlueprint.ReferenceID == CapturableAnchorEBP.ReferenceID));
            destinationAnchors.AddRange(input.Where(anchor => anchor.EntityBlueprint.ReferenceID == DestinationAnchorEBP.ReferenceID));

            for (int i = 0; i < startAnchors.Count; i++)
            {
                startAnchors[i].ScriptVariableName = kPayloadStartScriptNameFormat;
            }

            // The counter starts at 0 on a team's first destination and increases by one after
            // that. For example, the second destination of team index 1 becomes "payloadTeam1_01".
            Dictionary<TeamAttributes, int> anchorCountByTeam = new Dictionary<TeamAttributes, int>();
            for (int i = 0; i < destinationAnchors.Count; i++)
            {
                TeamAttributes team = (TeamAttributes)destinationAnchors[i].Team;
                if (anchorCountByTeam.ContainsKey(team) == false)
                {
                    anchorCountByTeam[team] = 0;
                }
                else
                {
                    anchorCountByTeam[team]++;
                }
                destinationAnchors[i].ScriptVariableName = string.Format(kPayloadDestinationScriptNameFormat, team.TeamIndex, anchorCountByTeam[team]);
            }
        }
    }
}
