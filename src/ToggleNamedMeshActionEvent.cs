/*
 * Builds an event naming a sim entity, a submesh by string, and whether that mesh should be shown.
 * GetEvent sets all three on a Reserve instance.
 */
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    public sealed class ToggleNamedMeshActionEvent : ExternalEvent<ToggleNamedMeshActionEvent>
    {
        public Entity<Sim> Entity { get; private set; }
        public string Submesh { get; private set; }
        public bool MeshVisible { get; private set; }

        /// <summary>
        /// The submesh name is stored without a null or empty check.
        /// </summary>
        public static ToggleNamedMeshActionEvent GetEvent(Entity<Sim> entity, string submesh, bool meshVisible)
        {
            ToggleNamedMeshActionEvent ev = Reserve();
            ev.Entity = entity;
            ev.Submesh = submesh;
            ev.MeshVisible = meshVisible;
            return ev;
        }
    }
}
