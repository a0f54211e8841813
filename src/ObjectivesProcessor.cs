/*
 * Keeps each entity's objectives in step with update and remove events and logs each change. The
 * handlers are added in OnInitialize and removed with the same method groups in OnShutdown.
 * DoProcess does no work per tick. Events for entities without an ObjectivesComponent are ignored.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public sealed class ObjectivesProcessor : SimProcessorBase
    {
        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public override void OnInitialize( EntityProcess< Sim, SimCreationPayload > entityProcess )
        {
            entityProcess.AddHandler< UpdateObjectiveEvent< Sim > >( OnUpdateObjective );
            entityProcess.AddHandler< RemoveObjectiveEvent< Sim > >( OnRemoveObjective );
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public override void OnShutdown( EntityProcess< Sim, SimCreationPayload > entityProcess )
        {
            entityProcess.RemoveHandler< UpdateObjectiveEvent< Sim > >( OnUpdateObjective );
            entityProcess.RemoveHandler< RemoveObjectiveEvent< Sim > >( OnRemoveObjective );
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        protected override void DoProcess( EntityProcess< Sim, SimCreationPayload > entityProcess, IConsistencyRecord consistencyRecord )
        {
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private void OnUpdateObjective( UpdateObjectiveEvent< Sim > ev )
        {
            // Updates go to the event's ObjectiveOwner, while removals go to the event's Entity.
            var objectivesComponent = ev.ObjectiveOwner.GetComponent< ObjectivesComponent< Sim > >();
            if( objectivesComponent != null == false )
            {
                return;
            }

            var objectiveKey = ev.ObjectiveKey;

            // The indexer setter inserts or replaces, so repeated updates for one key keep a
            // single entry. Fields the event does not mark as changed keep their stored values.
            objectivesComponent.Objectives.TryGetValue( objectiveKey, out var current );
            // For a key not stored yet, current is the default Objective, so any field the event
            // does not flag takes that default.
            var objective = objectivesComponent.Objectives[ objectiveKey ] = ApplyUpdate( current, ev );

            LogWriter.Game.Write( $"Updated objective: {objectiveKey}, Status: {objective.CurrentStatus}, Text:{objective.Text}" );
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private void OnRemoveObjective( RemoveObjectiveEvent< Sim > ev )
        {
            var objectivesComponent = ev.Entity.GetComponent< ObjectivesComponent< Sim > >();
            if( objectivesComponent != null == false )
            {
                return;
            }

            // Removing a key that is not present does nothing and logs nothing.
            if( objectivesComponent.Objectives.TryGetValue( ev.ObjectiveKey, out var objective ) == false )
            {
                return;
            }

            // The entry is read for the log line before it is removed.
            LogWriter.Game.Write( $"Remove objective: {ev.ObjectiveKey}, Status: {objective.CurrentStatus}, Text:{objective.Text}" );
            objectivesComponent.Objectives.Remove( ev.ObjectiveKey );
        }

        /// <summary>
        /// Full takes every field from the event; otherwise only the flagged fields change. The
        /// optional flag and the icon are not stored in an Objective.
        /// </summary>
        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private static Objective ApplyUpdate( Objective current, UpdateObjectiveEvent< Sim > ev )
        {
            // Full is tested directly against the bit mask; the other fields go through
            // HasChanged, and Full overrides them all.
            bool full = ( ev.UpdatedFields & UpdateObjectiveEvent< Sim >.UpdateFields.Full ) != 0;
            bool status = full || ev.HasChanged( UpdateObjectiveEvent< Sim >.UpdateFields.Status );
            bool visible = full || ev.HasChanged( UpdateObjectiveEvent< Sim >.UpdateFields.Visible );
            bool text = full || ev.HasChanged( UpdateObjectiveEvent< Sim >.UpdateFields.Localization );

            // The parent key always comes from the event, whatever the flags say. Worked example:
            // with only Status flagged, the status is the event's, while visibility, text and
            // format parameters keep their stored values.
            return new Objective( ev.ObjectiveParentKey,
                status ? ev.CurrentStatus : current.CurrentStatus,
                visible ? ev.IsVisible : current.IsVisible,
                text ? ev.LocID : current.Text,
                text ? ev.FormatParameters.ToArray() : current.FormatParameters );
        }
    }
}
