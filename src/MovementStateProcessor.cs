using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pooling;
using Carbon.Simulation.Data;
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public class MovementStateProcessor : SimProcessorBase, Carbon.Core.Services.IUse<PoolConfigProvider>
    {
        /// <summary>
        /// Label used to name the current movement state.
        /// </summary>
        static readonly Name sCurrentStateLabel = new Name(typeof(MovementStateProcessor), "CurrentState");

        PoolConfigProvider mPoolConfigProvider;

        PoolManager mMovementStatePools;
        private readonly Action<Entity<Sim>, EntityProcess<Sim, SimCreationPayload>, IConsistencyRecord> mProcessStateMachineDelegate;
    
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnInitialize(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            // The pool config provider must be bound through IUse before initialization.
            DebugFlow.Ensure(mPoolConfigProvider != null, DebugLevel.Mandatory);

            // Pools are created per processor here and disposed in OnShutdown.
            mMovementStatePools = new PoolManager(mPoolConfigProvider);

            // Runs the pipeline once for every mover already present at startup, before the first
            // DoProcess.
            EntityProcess<Sim, SimCreationPayload>.Iterate(entityProcess.GetPrimaryListFor<MovementStateEntry>(), mProcessStateMachineDelegate);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnShutdown(EntityProcess<Sim, SimCreationPayload> entityProcess)
        {
            DebugFlow.Ensure(
            
            mMovementStatePools != null);
            
            // After this, the processor needs OnInitialize again before its pools can be used.
            mMovementStatePools.Dispose();
            mMovementStatePools = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void DoProcess(EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            EntityProcess<Sim, SimCreationPayload>.Iterate(entityProcess.GetPrimaryListFor<MovementStateEntry>(), mProcessStateMachineDelegate);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ProcessStateMachine(Entity<Sim> moverEntity, EntityProcess<Sim, SimCreationPayload> entityProcess, IConsistencyRecord consistencyRecord)
        {
            ref MovementStateEntry movementStateEntry = ref moverEntity.GetComponent<MovementStateEntry>();

            {
                // Each mover gets a full tick of time at the start. The pipeline receives that
                // budget in both its input and its output.
                var remainingTime = InternalCore.RealTickDuration;

                // Do pipeline execution
                {
                    var dataInput = new MovementPipelineDataInput(moverEntity, entityProcess, remainingTime);
                    // Seeded with the current state, so the pipeline can leave it unchanged or
                    // replace it.
                    var dataOutput = new MovementPipelineDataOutput(movementStateEntry.CurrentState, remainingTime);
                    movementStateEntry.Pipeline.Execute(dataInput, dataOutput);
                }
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        void Carbon.Core.Services.IUse<PoolConfigProvider>.Bind(PoolConfigProvider service)
        {
            mPoolConfigProvider = service;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Carbon.Core.Services.IUse<PoolConfigProvider>.Unbind(PoolConfigProvider service)
        {
            // Clears the reference without checking which service is passed in.
            mPoolConfigProvider = null;
        }
    }
}
