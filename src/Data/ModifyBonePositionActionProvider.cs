/*
 * Provider for an action that modifies a bone position. Its only setting picks a bindable
 * skeleton, and CreateAction passes this provider into ModifyBonePositionAction.
 */
using Carbon.Audio;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Data;
using Carbon.Core.Editor;
using Carbon.Core.Entities;
using Carbon.Core.Network;
using Carbon.Core.Pipeline;
using Carbon.Simulation;
using Carbon.Simulation.Network.ClientSidePredictable.Events;
using Carbon.Simulation.Network.ClientSidePredictable.Instructions;
using Carbon.Simulation.Network.NetworkStreamable;
using Carbon.Simulation.ScriptEvents;
using Carbon.Simulation.Components;
using Carbon.Simulation.Interaction.Behaviours;

namespace Carbon.Simulation.Data
{
    [AttributeType(RuntimeInstantiable = false)]
    [EditorConfiguration(Description = "A kind of action that Modified the Bone Position")]
    public class ModifyBonePositionActionProvider : ActionProviderBase
    {
        /// <summary>
        /// The panel labels say Bone and Bound FX, but the stored value is a BindableSkeletons
        /// skeleton choice.
        /// </summary>
        [PropertyMetadata(
            Name = "Bone", // The display name on the property panel
            Category = "Bound FX", // The category of the property panel
            Description = "The Skeleton type to bind this FX to")]
        public BindableSkeletons Skeleton { get; set; }

        protected override ActionBase CreateAction()
        {
            return new ModifyBonePositionAction(this);
        }
    }
}
