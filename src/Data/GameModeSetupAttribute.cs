/*
 * Holds a game mode setup: the mode's name, the chosen parameter values, and unit lists. Each
 * Parameter pairs a reference to its parameter definition with a string value. All reading,
 * writing and Lua export of the value go through that definition, so the stored string is always
 * whatever the definition's GetValue gives back, turned into a string.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Scripting.Lua;

namespace Carbon.Simulation.Data
{
    [AttributeType(false)]
    public class GameModeSetupAttribute : ObjectBase
    {
        [PropertyMetadata(true, "Game Mode", "Admin", "Definition of the GameMode used for this setup")]
        public string GameModeDefinition { get; set; }
        [PropertyMetadata(true, "Gameplay Parameters", "Admin", "All parameters applicable to this setup")]
        public Collection<Parameter> Parameters { get; set; }
        [PropertyMetadata(true, "Forbidden Units")]
        public Collection<Reference<EntityBlueprint>> ForbiddenUnits { get; set; }
        [PropertyMetadata(true, "Customized Units")]
        public Collection<UnitOverrideDescriptor> CustomUnits { get; set; }
        [PropertyMetadata(true, "Variant Units")]
        public Collection<EntityVariantDescriptor> VariantEntities { get; set; }

        /// <summary>
        /// Creates empty collections so a new setup never has null lists.
        /// </summary>
        public GameModeSetupAttribute()
        {
            Parameters = new Collection<Parameter>();
            ForbiddenUnits = new Collection<Reference<EntityBlueprint>>();
            CustomUnits = new Collection<UnitOverrideDescriptor>();
            VariantEntities = new Collection<EntityVariantDescriptor>();
        }

        /// <summary>
        /// The stored value is kept as a string and interpreted by the referenced definition.
        /// ParamData is whatever the reference currently points at.
        /// </summary>
        public class Parameter
        {
            [RequiredReference]
            [PropertyMetadata(true, "", "Admin", "The parameter's metadata asset to use")]
            public Reference<GameModeSetupParameterAttribute> ParameterOptions { get; set; }
            [PropertyMetadata(true, "Value", "Admin", "The string value of this parameter")]
            public string ValueString { get; set; }

            public Parameter()
            {
                ParameterOptions = Reference.GetEmptyReference<GameModeSetupParameterAttribute>();
                ValueString = string.Empty;
            }

            /// <summary>
            /// The default value is passed through SetValue, so it is stored in the form the
            /// definition's GetValue produces.
            /// </summary>
            public Parameter(GameModeSetupParameterAttribute attribute)
            {
                ParameterOptions = new Reference<GameModeSetupParameterAttribute>();
                ParameterOptions.SetReferenceObject(attribute);
                SetValue(attribute.GetDefaultValueString());
            }

            /// <summary>
            /// A null or empty value leaves ValueString empty instead of falling back to the
            /// definition's default.
            /// </summary>
            public Parameter(GameModeSetupParameterAttribute attribute, string value)
            {
                ParameterOptions = new Reference<GameModeSetupParameterAttribute>();
                ParameterOptions.SetReferenceObject(attribute);
                if (string.IsNullOrEmpty(value) == false)
                {
                    SetValue(value);
                }
                else
                {
                    ValueString = string.Empty;
                }
            }

            public GameModeSetupParameterAttribute ParamData => (GameModeSetupParameterAttribute)ParameterOptions.ReferenceObject;

            /// <summary>
            /// Normalizes the input through the definition. For a bool parameter, "TRUE" is stored
            /// as "True", and an unparseable "yes" becomes the default. Without a definition, the
            /// current value is left unchanged.
            /// </summary>
            public void SetValue(string val)
            {
                if(ParamData == null)
                {
                    return;
                }

                ValueString = ParamData.GetValue(val).ToString();
            }
            
            public void SetDefaultValue()
            {
                if(ParameterOptions == null || ParamData == null)
                {
                    return;
                }
                ValueString = ParamData.GetDefaultValueString();
            }

            /// <summary>
            /// Converts ValueString with the definition each time, so a bool definition's Default
            /// applies to an empty or invalid string.
            /// </summary>
            public object GetValue()
            {
                return ParamData.GetValue(ValueString);
            }
            
            public void SetToLuaTable(LuaTable table)
            {
                ParamData.SetToLuaTable(ValueString, table);
            }
        }
    }
}
