using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Triggers an event to toggle the enabled state of a named mesh of an entity
    /// </summary>
    public sealed class ToggleNamedMeshAction : EventActionBase<ToggleNamedMeshActionEvent, ToggleNamedMeshActionProvider>
    {
        protected override ToggleNamedMeshActionEvent GetEvent(Entity<Sim> principal, ActionThread thread)
        {
            var ev = new ToggleNamedMeshActionEvent();
            // The mesh name and transform pick which mesh to toggle; SetVisible chooses between
            // showing and hiding it.
            ev.MeshName = Provider.MeshName;
            ev.TargetTransform = Provider.TargetTransform;
            ev.SetVisible = Provider.SetVisibility;
            return ev;
        }
    }
}
