/*
 * Describes a numeric game-mode setup parameter bounded by Min and Max, and turns a raw setup
 * string into a value for Lua. GetValue and SetToLuaTable both go through GetFloatValue, which
 * parses the string, clamps it into range and falls back to Default when parsing fails.
 * SetToLuaTable then stores either a fixed-point Real or an Int32 under LuaVariableName, depending
 * on IsIntRange.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Numerics.Float;
using Carbon.Scripting.Lua;
using System;
using LitJson;

namespace Carbon.Simulation.Data
{
    [AttributeType(false)]
    public class GameModeSetupRangeParameterAttribute : GameModeSetupParameterAttribute
    {
        [PropertyMetadata(true, "Whole Numbers", "Value", "Whether this parameter accepts ints only")]
        public bool IsIntRange
        {
            get;
            set;
        }

        [PropertyMetadata(true, "Max", "Value", "Maximum allowed value")]
        [JsonNumericalPrecision(3)]
        public float Max
        {
            set;
            get;
        }

        [PropertyMetadata(true, "Min", "Value", "Minimum allowed value")]
        [JsonNumericalPrecision(3)]
        public float Min
        {
            set;
            get;
        }

        [PropertyMetadata(true, "Default", "Value", "Default Value")]
        [JsonNumericalPrecision(3)]
        public float Default
        {
            set;
            get;
        }

        [PropertyMetadata(true, "Step", "Value", "Slider Step")]
        public int Step
        {
            set;
            get;
        }

        public override object GetValue(string valueString)
        {
            return GetFloatValue(valueString);
        }

        public override string GetDefaultValueString()
        {
            return Default.ToString();
        }
        
        /// <summary>
        /// Parses and clamps the string. With Min 0 and Max 10, "12.5" gives 10. Min must not
        /// exceed Max, or Math.Clamp throws.
        /// </summary>
        private float GetFloatValue(string valueString)
        {
            float v;
            if (float.TryParse(valueString, out v))
            {
                return System.Math.Clamp(v, Min, Max);
            }

            // Unparsable input such as "abc" returns Default as it stands, without clamping it to
            // Min and Max.
            return Default;
        }

        public override void SetToLuaTable(string valueString, LuaTable table)
        {
            float val = GetFloatValue(valueString);
            if (!IsIntRange)
            {
                Carbon.Core.Numerics.Q64.Real real = Carbon.Core.Numerics.Q64.Real.UnsafeFromFloat(val);
                table.Set(this.LuaVariableName, real);
            }
            else
            {
                // Convert.ToInt32 rounds halves to the even neighbour, so 2.5 stores 2 and 3.5
                // stores 4.
                table.Set(this.LuaVariableName, Convert.ToInt32(val));
            }
        }
    }
}
