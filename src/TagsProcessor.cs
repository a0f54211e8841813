using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Logging;
using Carbon.Simulation.Data;
using System;
using System.Diagnostics;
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
            Messenger<ApplyTagsModificationEvent>.AddListener(ApplyTagsModificationEventHandler);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim,SimCreationPayload> entityProcess)
        {
            Messenger<ApplyTagsModificationEvent>.RemoveListener(ApplyTagsModificationEventHandler);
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
                        // Each entry is checked on its own. Undefined tags and amounts of 0 or
                        // less are logged and skipped, while valid entries in the same event are
                        // still applied.
                        for (int i = 0; i < ev.Modifications.Count; i++)
                        {
                            IdentifiedTagModification mod = ev.Modifications[i];
                            if (mod.TagModification.Tag == Tag.Undefined)
                                Messenger<Entity<Sim>, CarbonLogLevel, string, Type>.Invoke(SimulationProcess.TaggedDebugLogEvent, ev.Entity,
                                    CarbonLogLevel.Debug, "Tried to add undefined tag, skipping process", typeof(TagsProcessor));
                            else if (mod.TagModification.Amount <= 0)
                                Messenger<Entity<Sim>, CarbonLogLevel, string, Type>.Invoke(SimulationProcess.TaggedDebugLogEvent, ev.Entity,
                                    CarbonLogLevel.Debug, "Tried to add less than one instance of a tag, skipping process", typeof(TagsProcessor));
                            else
                                ev.Entity.Components.Tags.AddTagModification(mod);
                        }
                        break;
                    }
                // Removal uses the same checks as addition, and each rejected entry is logged
                // separately.
                case ModificationOperation.Removal:
                    {
                        foreach (IdentifiedTagModification mod in ev.Modifications)
                            if (mod.TagModification.Tag == Tag.Undefined)
                                Messenger<Entity<Sim>, CarbonLogLevel, string, Type>.Invoke(SimulationProcess.TaggedDebugLogEvent, ev.Entity,
                                    CarbonLogLevel.Debug, "Tried to remove undefined tag, skipping process", typeof(TagsProcessor));
                            else if (mod.TagModification.Amount <= 0)
                                Messenger<Entity<Sim>, CarbonLogLevel, string, Type>.Invoke(SimulationProcess.TaggedDebugLogEvent, ev.Entity,
                                    CarbonLogLevel.Debug, "Tried to remove less than one instance of a tag, skipping process", typeof(TagsProcessor));
                            else
                                ev.Entity.Components.Tags.RemoveTagModification(mod);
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
