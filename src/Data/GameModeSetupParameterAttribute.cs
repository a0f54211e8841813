/*
 * Defines a game mode setup parameter: its Lua name, the game modes it applies to, and an optional
 * dependency on another parameter's value. Subclasses supply the default string, string-to-value
 * conversion and Lua export. IsApplicableInSetup combines the game-mode mask with the dependency
 * check. A dependency is followed to its parent, and the parent's own applicability is checked
 * again, so a chain of parameters is available only if every link in the chain is.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Scripting.Lua;
using LitJson;

namespace Carbon.Simulation.Data
{
    public abstract class GameModeSetupParameterAttribute : ObjectBase
    {
        /// <summary>
        /// Makes this parameter available only when the parent's stored value matches
        /// ExpectedValue, or does not match when Invert is set.
        /// </summary>
        public class ParameterDependency
        {
            public ParameterDependency()
            {
                ParentParameter = Reference.GetEmptyReference<GameModeSetupParameterAttribute>();
                ExpectedValue = string.Empty;
                Invert = false;
            }

            [PropertyMetadata(true, "Parent Parameter", 
                "",
                "Is this parameter dependent on another?" +
                "Easy way to not have to set up game mode masks to all parameters, and to have bool parameters control whether other parameters are applicable by value")]
            public Reference<GameModeSetupParameterAttribute> ParentParameter { get; set; }
            [PropertyMetadata(true, "Activate On Value", "", "The parent's expected value to activate this parameter")]
            public string ExpectedValue { get; set; }
            [PropertyMetadata(true, "Invert", "", "Invert so we can do stuff like 'this parameter is valid if parent is NOT zero'")]
            public bool Invert { get; set; }
        }

        [PropertyMetadata(true, "Display Name", "Admin", "Name of the parameter")]
        public string DisplayName { get; set; }
        [PropertyMetadata(true, "Lua Name", "Admin", "Lua reference name")]
        public string LuaVariableName { get; set; }
        [PropertyMetadata(true, "Applicable GameModes (gmda_name)", "Admin", "All modes for which this parameter is valid. If empty, assumes all game modes are valid")]
        public string[] ApplicableGameModes { get; set; }
        [PropertyMetadata(true, "Applicable Constraints", "Admin", "Applied constraints when this parameter is applicable")]
        public Collection<Reference<GameModeConstraintEntityBlueprint>> ApplicableConstraints { get; set; }
        [PropertyMetadata(true, "Parent Parameter Dependency", "Admin", "Setup for this parameter to depend on another parameter having a certain value")]
        public ParameterDependency Dependency { get; set; }
        [PropertyMetadata(true, "Draw Index", "Admin", "Parameters are ordered by this index when drawn in the Game Mode editor")]
        [JsonNumericalPrecision(3)]
        public float Index { get; set; }
        [PropertyMetadata(true, "Implemented", "Admin", 
            "Whether or not this parameter should be serialized in the game mode editor. Allows for a better WIP workflow")]
        public bool Implemented { get; set; }

        public bool IsDependent => Dependency.ParentParameter.IsEmpty() == false;

        public bool HasConstraints => ApplicableConstraints.Count > 0;

        public abstract string GetDefaultValueString();
        public abstract object GetValue(string valueString);
        public abstract void SetToLuaTable(string valueString, LuaTable table);

        /// <summary>
        /// Creates the constraint list and the dependency so IsDependent and HasConstraints can
        /// read them after construction.
        /// </summary>
        public GameModeSetupParameterAttribute()
        {
            ApplicableConstraints = new Collection<Reference<GameModeConstraintEntityBlueprint>>();
            Dependency = new ParameterDependency();
        }

        public bool IsAvailableFromParent(GameModeSetupAttribute setup)
        {
            if(!IsDependent)
            {
                // lol, it's available
                return true;
            }

            // find the relevant parameter
            GameModeSetupAttribute.Parameter parentParameter = null;

            // No break is used, so if several setup entries refer to the parent, the last one is
            // used.
            for (int i = 0; i < setup.Parameters.Count; i++)
            {
                if (Dependency.ParentParameter.ReferenceID == setup.Parameters[i].ParamData.ID)
                {
                    parentParameter = setup.Parameters[i];
                }
            }

            // A parent missing from the setup makes this parameter unavailable.
            if (parentParameter == null)
            {
                return false;
            }

            if(!parentParameter.ParamData.IsApplicableInSetup(setup))
            {
                return false;
            }

            // Compares strings ordinally, ignoring case. For example, a stored "True" matches an
            // expected "true", and Invert then makes the parameter unavailable.
            bool valueMatch = string.Equals(parentParameter.ValueString, Dependency.ExpectedValue, System.StringComparison.OrdinalIgnoreCase);
            return Dependency.Invert ? (!valueMatch) : (valueMatch);
        }

        public bool IsApplicableInGameMode(string gameModeName)
        {
            // All game modes default to true when there's no per-game mode masking specified
            if(ApplicableGameModes == null || ApplicableGameModes.Length == 0)
            {
                return true;
            }

            // Compares game mode names ordinally, ignoring case.
            for(int i=0;i<ApplicableGameModes.Length;i++)
            {
                if(string.Equals(ApplicableGameModes[i], gameModeName, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The game-mode mask is checked first, so the parent lookup runs only for modes this
        /// parameter applies to.
        /// </summary>
        public bool IsApplicableInSetup(GameModeSetupAttribute setup)
        {
            if(!IsApplicableInGameMode(setup.GameModeDefinition))
            {
                return false;
            }

            return IsAvailableFromParent(setup);
        }
    }
}
