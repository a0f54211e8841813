using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Editor;
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Simulation;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// Designer setting for an action that turns the shield shader on or off for entities that have
    /// a ShieldShaderComponent.
    /// </summary>
    [AttributeType(RuntimeInstantiable = false)]
    [EditorConfiguration(Description = "An action that controls the shield shader on entities with a ShieldShaderComponent")]
    public sealed class ToggleShieldShaderActionProvider : ActionProviderBase
    {
        [PropertyMetadata(
            Name = "Enable", // The display name on the property panel
            Category = "Shader", // The category of the property panel
            Description = "Whether the shield shader should be enabled or not")]
        public bool Enable { get; set; }

        [PropertyMetadata(
            Name = "Glow Color", // The display name on the property panel
            Category = "Shader", // The category of the property panel
            Description = "The colour to use when applying the shield shader. Ignored if Enable is false")]
        public Colour GlowColour { get; set; }


        [PropertyMetadata(
            Name = "Grid Color", // The display name on the property panel
            Category = "Shader", // The category of the property panel
            Description = "The colour to use when applying the shield shader. Ignored if Enable is false")]
        public Colour GridColour { get; set; }

        public ToggleShieldShaderActionProvider()
        {
            // New providers default to turning the shader on. Turning it off has to be chosen
            // explicitly.
            Enable = true;
        }

        protected override ActionBase CreateAction()
        {
            // The action reads Enable and the colours from this provider.
            return new ToggleShieldShaderAction(this);
        }
    }
}
