using Carbon;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    /// <summary>
    /// Does no work per step. Tag changes are applied only through ApplyTagsModificationEvent.
    /// </summary>
    public class TagsProcessor : SimProcessorBase
    {
        #region ProcessorBase
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim,SimCreationPayload> entityProcess)
        {
            // The tags components the initializer reserves live as long as the process.
            TagsComponent<Sim>.InitializePooledComponentID(entityProcess.EntitySystem, entityProcess.ComponentPools);
            entityProcess.AddHandler<ApplyTagsModificationEvent>(ApplyTagsModificationEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim,SimCreationPayload> entityProcess)
        {
            entityProcess.RemoveHandler<ApplyTagsModificationEvent>(ApplyTagsModificationEventHandler);
            TagsComponent<Sim>.ShutdownPooledComponentID();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim,SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            // Intentionally left blank
        }
        #endregion

        #region Tags Event Handling
        /// <summary>
        /// Any operation other than Addition or Removal throws NotSupportedException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyTagsModificationEventHandler(ApplyTagsModificationEvent ev)
        {
            switch (ev.Operation)
            {
                case ModificationOperation.Addition:
                    {
                        // Each entry is checked on its own. Undefined tags are logged and skipped,
                        // while valid entries in the same event are still applied. (A modification
                        // carries no amount in this version, so there is no amount check.)
                        for (int i = 0; i < ev.Modifications.Count; i++)
                        {
                            IdentifiedTagModification mod = ev.Modifications[i];
                            if (mod.TagModification.Tag?.Instance == null)
                                Log.Debug(nameof(TagsProcessor), "{0}: Tried to add undefined tag, skipping process", ev.Entity);
                            else
                                ev.Entity.Get<TagsComponent<Sim>>().TagModifications.Add(mod);
                        }
                        // The live flags follow the modifications.
                        TagsHelper.RecalculateFlags(ev.Entity.Get<TagsComponent<Sim>>());
                        break;
                    }
                // Removal uses the same check as addition, and each rejected entry is logged
                // separately. Entries are removed by their ID.
                case ModificationOperation.Removal:
                    {
                        foreach (IdentifiedTagModification mod in ev.Modifications)
                            if (mod.TagModification.Tag?.Instance == null)
                                Log.Debug(nameof(TagsProcessor), "{0}: Tried to remove undefined tag, skipping process", ev.Entity);
                            else
                                ev.Entity.Get<TagsComponent<Sim>>().TagModifications.Remove(mod);
                        TagsHelper.RecalculateFlags(ev.Entity.Get<TagsComponent<Sim>>());
                        break;
                    }
                default:
                    {
                        throw new NotSupportedException("The TagsModification operation was not supported in this switch case. Operation: " + ev.Operation);
                    }
            }
        }
        #endregion
    }
}
