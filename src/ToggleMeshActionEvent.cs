/*
 * A pooled external event that carries an entity, one of its submesh types, and whether that
 * submesh should be visible. It follows the same GetEvent, Clone and OnEventReleased cycle as the
 * other external events here.
 */
#region

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;

#endregion

namespace Carbon.Simulation
{
    public sealed class ToggleMeshActionEvent : ExternalEvent<ToggleMeshActionEvent>
    {
        private bool meshVisible;

        private ModelViewTypes.SubmeshTypes submesh;

        static ToggleMeshActionEvent()
        {
            InitialiseEventPool();
            EnableFilterCheck();
        }

        public Entity<Sim> Entity { get; private set; }

        public ModelViewTypes.SubmeshTypes Submesh
        {
            get => submesh;
            private set => submesh = value;
        }

        public bool MeshVisible
        {
            get => meshVisible;
            private set => meshVisible = value;
        }

        public override ToggleMeshActionEvent Clone()
        {
            return GetEvent(Entity, Submesh, MeshVisible);
        }

        /// <summary>
        /// The visible parameter is stored as MeshVisible, and both the pooled path and the new
        /// path set the same three fields.
        /// </summary>
        public static ToggleMeshActionEvent GetEvent(Entity<Sim> entity, ModelViewTypes.SubmeshTypes submesh, bool visible)
        {
            if (!CheckCanUseCachedEvent())
                return new ToggleMeshActionEvent { Entity = entity, Submesh = submesh, MeshVisible = visible };

            var evt = RequestNewEvent();
            evt.Entity = entity;
            evt.Submesh = submesh;
            evt.MeshVisible = visible;

            return evt;
        }

        /// <summary>
        /// After release, Submesh holds the enum's zero value and MeshVisible is false, so a
        /// released event carries no entity or mesh state.
        /// </summary>
        protected override void OnEventReleased()
        {
            Entity = default;
            Submesh = default;
            MeshVisible = default;
        }
    }
}
