/*
 * Provider for an action that changes a position attribute. It names the required
 * PositionAttribute and a PositionModificationOperation that says how to change it. CreateAction
 * passes this provider to ModifyPositionAttributeAction, which receives both settings through it.
 */
using System;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Data;
using Carbon.Core.Editor;
using Carbon.Core.Entities;
using Carbon.Core.Network;
using Carbon.Core.Pipeline;
using Carbon.Simulation.Network.ClientSidePredictable.Events;
using Carbon.Simulation.Network.NetworkStreamable;
using Carbon.Simulation.ScriptEvents;
using Carbon.Simulation.Components;
using Carbon.Simulation;
namespace Carbon.Simulation.Data
{
    [AttributeType(RuntimeInstantiable = false)]
    [EditorConfiguration(Description = "A kind of action that Modified the Position Attribute")]
    public class ModifyPositionAttributeActionProvider : ActionProviderBase
    {
        [RequiredReference]
        [PropertyMetadata(
        Name = "Position Attribute to modify", // The display name on the property panel
        Category = "action setting", // The category of the property panel
        Description = "The position attribute to modify")]
        public Reference<PositionAttribute> PosAttributeToModify { get; set; }

        /// <summary>
        /// No default is assigned in this class, so an unset value is the enum's default (0).
        /// </summary>
        [PropertyMetadata(
        Name = "Modify Action", // The display name on the property panel
        Category = "action setting", // The category of the property panel
        Description = "How to modify the Position Attribute")]
        public PositionModificationOperation ModifyAction { get; set; }

        protected override ActionBase CreateAction()
        {
            return new ModifyPositionAttributeAction(this);
        }
    }
}
