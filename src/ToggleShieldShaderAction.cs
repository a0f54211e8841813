/*
 * Event action that builds a ToggleShieldShaderEvent for the principal from the provider's glow
 * colour, grid colour and enable flag, handing it to the base class through GetEvent.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Simulation.Data;
using Carbon.Core.Numerics.Q64;


namespace Carbon.Simulation 
{
    public class ToggleShieldShaderAction : EventActionBase<ToggleShieldShaderEvent, ToggleShieldShaderActionProvider>
    {
        public ToggleShieldShaderAction(ToggleShieldShaderActionProvider actionProvider) : base(actionProvider) { }

        protected override ToggleShieldShaderEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            return ToggleShieldShaderEvent.GetEvent(principal, mActionProvider.GlowColour, mActionProvider.GridColour, mActionProvider.Enable);
        }
        
    }
}
