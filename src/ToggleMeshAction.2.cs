using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Triggers an event to toggle the enabled state of a mesh (ie visualization) of an entity
    /// </summary>
    public sealed class ToggleMeshAction : EventActionBase<ToggleMeshActionEvent, ToggleMeshActionProvider>
    {
        protected override ToggleMeshActionEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            var ev = new ToggleMeshActionEvent();
            // Only the visibility flag is sent; the receiver decides which mesh it applies to.
            ev.SetVisible = Provider.SetVisibility;
            return ev;
        }
    }
}
