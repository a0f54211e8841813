/*
 * A true/false setup parameter that reads its stored string, falls back to Default when the string
 * does not parse, and writes the result into a Lua table.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Scripting.Lua;

namespace Carbon.Simulation.Data
{
    [AttributeType(false)]
    public class GameModeSetupBoolParameterAttribute : GameModeSetupParameterAttribute
    {
        [PropertyMetadata(true, "Default", "Value", "Default Value")]
        public bool Default { get; set; }

        public override string GetDefaultValueString()
        {
            return Default.ToString();
        }

        /// <summary>
        /// bool.TryParse accepts "true" and "false" in any letter case, and any other string gives
        /// Default.
        /// </summary>
        public override object GetValue(string valueString)
        {
            bool val;
            if (bool.TryParse(valueString, out val))
            {
                return val;
            }
            return Default;
        }

        public override void SetToLuaTable(string valueString, LuaTable table)
        {
            bool value = (bool)GetValue(valueString);
            // Writes the value under the definition's LuaVariableName.
            table.Set(LuaVariableName, value);
        }
    }
}
