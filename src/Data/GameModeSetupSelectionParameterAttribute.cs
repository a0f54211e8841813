/*
 * Describes a game-mode setup parameter limited to a fixed list of string options, and writes the
 * chosen one into a Lua table. GetValue accepts a setup string only if it matches an entry in
 * Options and otherwise yields Default. SetToLuaTable stores that result under LuaVariableName.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Float;
using Carbon.Scripting.Lua;
using System;

namespace Carbon.Simulation.Data
{
    [AttributeType(false)]
    public class GameModeSetupSelectionParameterAttribute : GameModeSetupParameterAttribute
    {
        [PropertyMetadata(true, "Available Options", "Value", "")]
        public string[] Options
        {
            set;
            get;
        }
        
        [PropertyMetadata(true, "Default", "Value", "Default Value")]
        public string Default
        {
            set;
            get;
        }

        public GameModeSetupSelectionParameterAttribute()
        {
            // Starts empty, so GetDefaultValueString has a non-null value before the property is
            // configured.
            Default = string.Empty;
        }

        public override string GetDefaultValueString()
        {
            return Default;
        }

        public override object GetValue(string valueString)
        {
            // Options must be set, since its Length is read. The match ignores case, and the
            // caller's spelling is returned: with Options {"Easy"}, "EASY" returns "EASY".
            for (int i = 0; i < Options.Length; ++i)
            {
                if (string.Equals(valueString, Options[i], StringComparison.OrdinalIgnoreCase))
                {
                    return valueString;
                }
            }

            return Default;
        }

        public override void SetToLuaTable(string valueString, LuaTable table)
        {
            table.Set<string, object>(this.LuaVariableName, GetValue(valueString));
        }
    }
}
