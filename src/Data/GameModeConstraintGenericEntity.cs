/*
 * Checks that a map holds the required number of placeable entities of the constrained blueprints,
 * counted over the whole map, per player, per pair of players or per team. SetupValidation decides
 * which group checks run. Evaluate always runs, and slot and symmetry checks are added when their
 * flags are set. Every check reads the same team setup and the expected amount from
 * GetExpectedAmount, and reports problems through Fail. NameEntities separately builds each
 * entity's script variable name from a template with wildcards.
 */
using System;
using System.Linq;

using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;

using static Carbon.Simulation.Data.LevelAttributes;

namespace Carbon.Simulation.Data
{
    [AttributeType(false)]
    public class GameModeConstraintGenericEntity : GameModeConstraintEntityBlueprint
    {
        /// <summary>
        /// How a counted amount is compared with the expected amount. Evaluate turns this into the
        /// mCompare delegate.
        /// </summary>
        public enum AmountComparison
        {
            AtLeast,
            Exactly
        }
        /// <summary>
        /// The unit that amounts are counted over. For PerPlayer and PerPlayerPair the total must
        /// divide evenly into that unit before the comparison is made.
        /// </summary>
        public enum AmountTeamFilter
        {
            Map,
            PerTeam,
            PerPlayer,
            PerPlayerPair
        }
        
        /// <summary>
        /// Wildcards that NameEntities replaces in ScriptVariableName: the 1-based team index, the
        /// entity's PlayerSlot value as stored, and the entity's 0-based position in the input.
        /// </summary>
        const string kTeamIndexVarNameWildCardFormat = "{teamIndex}";
        const string kSlotIndexVarNameWildCardFormat = "{slotIndex}";
        const string kEntityIndexVarNameWildCardFormat = "{index}";

        /// <summary>
        /// Reassigned at the start of each Evaluate call from Comparison, so later changes to
        /// Comparison take effect on the next evaluation.
        /// </summary>
        Func<int, int, bool> mCompare;

        [PropertyMetadata(true, "Comparison")]
        public AmountComparison Comparison { get; set; }
        [PropertyMetadata(true, "PlayerFilter")]
        public AmountTeamFilter Filter { get; set; }
        [PropertyMetadata(true, "Amount")]
        public int Amount { get; set; }
        /// <summary>
        /// Adds the symmetry check when set, and adds an extra sentence to the error text built by
        /// BuildErrorString.
        /// </summary>
        [PropertyMetadata(true, "Force Team Symmetry")]
        public bool AssertSymmetry { get; set; }
        /// <summary>
        /// When set, the expected amount comes from mCustomData, and Amount is used only if that
        /// value cannot be read as a boxed float.
        /// </summary>
        [PropertyMetadata(true,"Try Dynamic")]
        public bool TryUseDynamicAmount { get; set; }
        /// <summary>
        /// Only PerPlayer and PerTeam filters have a slot check. With any other filter, enabling
        /// this makes the slot layer return false.
        /// </summary>
        [PropertyMetadata(true, "Validate Slots")]
        public bool ValidateSlotAssignment { get; set; }
        /// <summary>
        /// Template for entity script names; an empty value clears the names of all entities passed
        /// to NameEntities.
        /// </summary>
        [PropertyMetadata(true, "Script Name")]
        public string ScriptVariableName { get; set; }

        /// <summary>
        /// Evaluate is added in every case. The slot and symmetry layers depend on the flags as
        /// they stand when this method runs, so later flag changes have no effect until it runs
        /// again.
        /// </summary>
        protected override void SetupValidation()
        {
            AddGroupValidationLayer(Evaluate);
            if (ValidateSlotAssignment)
            {
                AddGroupValidationLayer(ValidateSlots);
            }
            if (AssertSymmetry)
            {
                AddGroupValidationLayer(ValidateSymmetry);
            }
        }

        /// <summary>
        /// Dispatches on Filter. Map and PerPlayerPair have no slot rule, so for those filters this
        /// returns false without calling Fail.
        /// </summary>
        bool ValidateSlots(Collection<PlaceableEntityDescriptor> dataList)
        {
            if (Filter == AmountTeamFilter.PerPlayer)
            {
                return ValidatePerPlayerSlots(dataList);
            }
            else if (Filter == AmountTeamFilter.PerTeam)
            {
                return ValidatePerTeamSlots(dataList);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Counts entities per player slot and requires each slot to have exactly the expected
        /// amount, even when Comparison is AtLeast. PlayerSlot is 1-based, so slot 1 becomes index
        /// 0.
        /// </summary>
        bool ValidatePerPlayerSlots(Collection<PlaceableEntityDescriptor> dataList)
        {
            bool hadFailed = false;
            int[] slots = new int[mTeamsSetup.PlayerCount];
            int expectedAmount = GetExpectedAmount();
            for(int i=0;i<dataList.Count;i++)
            {
                int slotIndex = dataList[i].PlayerSlot - 1;
                // Entities whose slot falls outside 1..PlayerCount, including slot 0, are left out
                // of the count instead of causing an index error.
                if (slotIndex >= 0 && slotIndex < slots.Length)
                {
                    ++slots[slotIndex];
                }
            }

            // Every failing slot gets its own message, so all gaps are reported in one pass
            // instead of stopping at the first.
            for(int i=0;i<slots.Length;i++)
            {
                if (slots[i] != expectedAmount)
                {
                    hadFailed = true;
                    Fail($"Couldn't find an entity for slot {i + 1} of types {GetCombinedBlueprintsNames()}");
                }
            }

            return !hadFailed;
        }

        /// <summary>
        /// Counts only entities on the first slot of each team's block of slots. For example, with
        /// 4 players and 2 teams, playersPerTeam is 2, so entities on slots 1 and 3 (indices 0 and
        /// 2) count toward their team's total.
        /// </summary>
        bool ValidatePerTeamSlots(Collection<PlaceableEntityDescriptor> dataList)
        {
            bool hadFailed = false;
            int[] slots = new int[mTeamsSetup.TeamCount];
            int playersPerTeam = mTeamsSetup.PlayerCount / mTeamsSetup.TeamCount;
            int expectedAmount = GetExpectedAmount();

            for(int i=0;i<dataList.Count;i++)
            {
                int slotIndex = dataList[i].PlayerSlot - 1;
                TeamAttributes team = (TeamAttributes)dataList[i].Team;
                // Entities without a team cannot be assigned to a team's count.
                if (team == null)
                {
                    continue;
                }
                int teamIndex = team.TeamIndex;
                // Slot 0 gives index -1, and -1 % playersPerTeam is -1 in C#, so such entities are
                // never counted.
                if (slotIndex % playersPerTeam == 0 && teamIndex < mTeamsSetup.TeamCount)
                {
                    ++slots[teamIndex];
                }
            }

            for(int i = 0; i < slots.Length; i++)
            {
                if (slots[i] != expectedAmount)
                {
                    // The message names the first slot of the team's block, for example team index
                    // 1 with 2 players per team reports slot 3.
                    int representativeSlot = i * playersPerTeam;
                    Fail($"Couldn't find an entity for slot {representativeSlot + 1} of types {GetCombinedBlueprintsNames()}");
                    hadFailed = true;
                }
            }

            return !hadFailed;
        }

        /// <summary>
        /// The first team's entity count is the reference, and each later team must match it.
        /// Entities without a team are ignored. The check stops after the first mismatch, so only
        /// one message is reported.
        /// </summary>
        bool ValidateSymmetry(Collection<PlaceableEntityDescriptor> dataList)
        {
            int amountInTeam = -1;
            for(int i = 0; i < mTeamsSetup.TeamCount; i++)
            {
                Collection<PlaceableEntityDescriptor> teamCollection = new Collection<PlaceableEntityDescriptor>();
                teamCollection.AddRange(dataList.Where(ebp => {
                    TeamAttributes team = (TeamAttributes)ebp.Team;
                    return team != null && team.TeamIndex == i;
                }));
                if (amountInTeam == -1)
                {
                    amountInTeam = teamCollection.Count;
                    continue;
                }
                if (amountInTeam != teamCollection.Count)
                {
                    Fail($"Symmetry failed for entities {GetCombinedBlueprintsNames()}. Please make sure that each team has the same amount of place entities of these types");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Starts from expectedAmount &gt; -1, so a negative expected amount fails regardless of
        /// the counts. The &amp;= steps keep evaluating after a false result, and a single combined
        /// message is reported at the end.
        /// </summary>
        bool Evaluate(Collection<PlaceableEntityDescriptor> input)
        {

            // Evaluate comparison
            if (Comparison == AmountComparison.AtLeast)
            {
                mCompare = (a, b) => {
                    return a >= b;
                };
            } else if(Comparison == AmountComparison.Exactly)
            {
                mCompare = (a, b) => {
                    return a == b;
                };
            }

            int expectedAmount = GetExpectedAmount();
            bool result = expectedAmount > -1;

            // Amounts
            if (Filter == AmountTeamFilter.Map)
            {
                // Map: the total number of entities is compared directly with the expected amount.
                result &= mCompare(input.Count, expectedAmount);
            }
            else if (Filter == AmountTeamFilter.PerPlayer)
            {
                // PerPlayer: for example, 8 entities with 4 players gives 2 per player, which
                // passes AtLeast 2. 7 entities fails the divisibility check before the comparison.
                result &= (input.Count % mTeamsSetup.PlayerCount) == 0;
                result &= mCompare(input.Count / mTeamsSetup.PlayerCount, expectedAmount);
            }
            else if (Filter == AmountTeamFilter.PerPlayerPair)
            {
                // PerPlayerPair needs an even player count of at least 2. The division inside the
                // block relies on this guard to avoid dividing by zero. For example, 6 players
                // make 3 pairs, and 6 entities give 2 per pair.
                result &= (mTeamsSetup.PlayerCount % 2) == 0 && mTeamsSetup.PlayerCount >= 2;
                if (result)
                {
                    result &= input.Count % (mTeamsSetup.PlayerCount / 2) == 0;
                    result &= mCompare(input.Count / (mTeamsSetup.PlayerCount / 2), expectedAmount);
                }
            }
            else if (Filter == AmountTeamFilter.PerTeam)
            {
                // PerTeam: each team's count, over entities that have that team index, must
                // satisfy the comparison on its own. Entities without a team are never counted.
                for(int i = 0; i < mTeamsSetup.TeamCount; i++)
                {
                    int count = input.Count(
                        ebp => {
                            TeamAttributes team = (TeamAttributes)ebp.Team;
                            return team != null && team.TeamIndex == i;
                        }
                    );
                    result &= mCompare(count, expectedAmount);
                }
            }

            if (result == false)
            {
                Fail(BuildErrorString());
            }

            return result;
        }

        /// <summary>
        /// Unboxing mCustomData as float throws if it holds another boxed type or is null, and the
        /// catch then falls back to Amount. A stored 2.7 is truncated to 2.
        /// </summary>
        int GetExpectedAmount()
        {
            int expectedAmount = -1;
            if (TryUseDynamicAmount)
            {
                try
                {
                    expectedAmount = (int)(float)mCustomData;
                }
                catch(Exception)
                {
                    expectedAmount = Amount;
                }
            }
            else
            {
                expectedAmount = Amount;
            }
            return expectedAmount;
        }

        /// <summary>
        /// Example output: "Your map should have at least 2 entities of the types (combined) [A, B]
        /// per team." When AssertSymmetry is set, the equal-amount sentence is added after it.
        /// </summary>
        string BuildErrorString()
        {
            string errorString = string.Empty;

            int expectedAmount = GetExpectedAmount();
            string amountToStr = Comparison == AmountComparison.Exactly ? "exactly" : "at least";
            string filterToStr = string.Empty;
            switch (Filter)
            {
                case AmountTeamFilter.PerPlayer:
                    filterToStr = "per player";
                    break;
                case AmountTeamFilter.PerTeam:
                    filterToStr = "per team";
                    break;
                case AmountTeamFilter.PerPlayerPair:
                    filterToStr = "for every 2 players";
                    break;
                case AmountTeamFilter.Map:
                    filterToStr = "total";
                    break;
            }

            string blueprintNames = GetCombinedBlueprintsNames();

            errorString = $"Your map should have {amountToStr} {expectedAmount} entities of the types (combined) [{blueprintNames}] {filterToStr}. ";

            if (AssertSymmetry)
            {
                errorString += "All teams should have an equal amount of these entities";
            }

            return errorString;
        }

        /// <summary>
        /// Joins each constrained blueprint's editor display name with ", ". Returns an empty
        /// string when there are none.
        /// </summary>
        private string GetCombinedBlueprintsNames()
        {
            string result = string.Empty;
            for(int i=0;i<ConstrainedBlueprints.Count;i++)
            {
                result += ConstrainedBlueprints[i].ReferenceObject.EditorDisplayName;
                if (i != ConstrainedBlueprints.Count - 1)
                {
                    result += ", ";
                }
            }

            return result;
        }

        /// <summary>
        /// Builds each name from the template. For example, "spawn_{teamIndex}_{index}" for the
        /// fourth entity of team index 0 becomes "spawn_1_3". When the entity has no team, or
        /// TeamIndex + 1 is not positive, the {teamIndex} wildcard stays in the name as literal
        /// text.
        /// </summary>
        protected override void NameEntities(Collection<PlaceableEntityDescriptor> input)
        {
            for(int i=0;i<input.Count;i++)
            {
                if (string.IsNullOrEmpty(ScriptVariableName))
                {
                    input[i].ScriptVariableName = string.Empty;
                }
                else
                {
                    string varName = ScriptVariableName;
                    TeamAttributes team = (TeamAttributes)input[i].Team;
                    if (team != null)
                    {
                        int adjustedTeamIndex = team.TeamIndex + 1;
                        if (adjustedTeamIndex > 0)
                        {
                            varName = varName.Replace(kTeamIndexVarNameWildCardFormat, adjustedTeamIndex.ToString());
                        }
                    }
                    int adjustedSlotIndex = input[i].PlayerSlot;
                    varName = varName.Replace(kSlotIndexVarNameWildCardFormat, adjustedSlotIndex.ToString());
                    varName = varName.Replace(kEntityIndexVarNameWildCardFormat, i.ToString());
                    input[i].ScriptVariableName = varName;
                }
            }
        }
    }
}
