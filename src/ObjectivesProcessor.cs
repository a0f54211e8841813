using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    /// <summary>
    /// Handles objective events only; nothing is done per tick.
    /// </summary>
    public sealed class ObjectivesProcessor : SimProcessorBase
    {
        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public override void OnInitialize( EntityProcess< Sim, SimCreationPayload > entityProcess )
        {
            // Subscriptions made here must be matched one for one in OnShutdown, or handlers stay
            // attached after shutdown.
            entityProcess.Subscribe< UpdateObjectiveEvent< Sim > >( OnUpdateObjective );
            entityProcess.Subscribe< RemoveObjectiveEvent< Sim > >( OnRemoveObjective );
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public override void OnShutdown( EntityProcess< Sim, SimCreationPayload > entityProcess )
        {
            entityProcess.Unsubscribe< UpdateObjectiveEvent< Sim > >( OnUpdateObjective );
            entityProcess.Unsubscribe< RemoveObjectiveEvent< Sim > >( OnRemoveObjective );
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        protected override void DoProcess( EntityProcess< Sim, SimCreationPayload > entityProcess, IConsistencyRecord consistencyRecord )
        {
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private void OnUpdateObjective( UpdateObjectiveEvent< Sim > ev )
        {
            var objectivesComponent = ev.Entity.GetComponent< ObjectivesComponent< Sim > >();
            // Entities without the component silently ignore objective updates.
            if( objectivesComponent != null == false )
            {
                return;
            }

            var objectiveKey = ev.ObjectiveKey;

            // The indexer setter inserts or replaces, so repeated updates for one key keep a
            // single entry.
            var objective = objectivesComponent.Objectives[ objectiveKey ] = ev.Objective;

            LogWriter.Game.Write( $"Updated objective: {objectiveKey}, Property: {objective.Property.Value}, Value:{objective.Value.Value}" );
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        private void OnRemoveObjective( RemoveObjectiveEvent< Sim > ev )
        {
            var objectivesComponent = ev.Entity.GetComponent< ObjectivesComponent< Sim > >();
            if( objectivesComponent != null == false )
            {
                return;
            }

            // Removing an unknown key is a no-op with no log line.
            if( objectivesComponent.Objectives.TryGetValue( ev.ObjectiveKey, out var objective ) == false )
            {
                return;
            }

            // Logged before Remove so the logged values come from the entry still stored.
            LogWriter.Game.Write( $"Remove objective: {ev.ObjectiveKey}, Property: {objective.Property.Value}, Value:{objective.Value.Value}" );
            objectivesComponent.Objectives.Remove( ev.ObjectiveKey );
        }
    }
}
