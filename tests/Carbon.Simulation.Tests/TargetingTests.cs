/*
 * Drives TargetingStateMachineProcessor by hand over a BareEntityProcess. The process is bound to
 * a pool config and set up, and the processor gets a profiler and is initialized. A tank's
 * targeting state machine is overridden with a test idle state that always nominates the same
 * enemy. Posting an instantiation lifetime event enters that state, and each Process call ticks
 * it. A handler records every TargetCandidatesChangedEvent, and a removal request takes the
 * component off. OnShutdown and TearDown run in finally, so a failed assertion still releases the
 * process.
 */
using System;
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The targeting state machine processor over a bare entity process.
    public class TargetingTests
    {
        // Nominates one fixed attack target in range on every tick.
        private sealed class FixedTargetState : TargetingStateBase
        {
            /// <summary>
            /// Set before the state is installed; Tick wraps it in a new Target on every call.
            /// </summary>
            public Entity<Sim> Target;
            public override Type GetType() => typeof(FixedTargetState);
            public override int GetChecksum() => 0;
            public override TargetCandidates Enter(Entity<Sim> entity, TargetingStateMachinePayload payload) => TargetCandidates.None;
            public override TargetCandidates Exit(Entity<Sim> entity, TargetingStateMachinePayload payload) => TargetCandidates.None;
            /// <summary>
            /// Returns equal candidates on every tick, with the attack target in range, so only the
            /// first Process call should announce a change.
            /// </summary>
            public override TargetCandidates Tick(Entity<Sim> entity, TargetingStateMachinePayload payload) => new TargetCandidates(Target<Sim>.Create(Target), true, Target<Sim>.None);
        }

        [Fact]
        public void TheTargetingStateTickSetsCandidatesAndTellsOnlyOfChanges()
        {
            var process = new BareEntityProcess();
            ((IUse<PoolConfigProvider>)process).Bind(new PoolConfigProvider());
            process.SetUp();
            var processor = new TargetingStateMachineProcessor();
            try
            {
                ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(new ScopeBasedProfiler<SimProfilerCategory>());
                processor.OnInitialize(process);
                var changes = new List<TargetCandidates>();
                // Each change event adds its new candidates here, so the list's length is the
                // number of changes that were announced.
                process.AddHandler<TargetCandidatesChangedEvent>(e => changes.Add(e.NewTargetCandidates));

                EntitySystem<Sim> entities = process.EntitySystem;
                Entity<Sim> enemy = entities.CreateEntity("enemy");
                Entity<Sim> tank = entities.CreateEntity("tank");
                var targetingSM = tank.AddComponent(new TargetingStateMachine());
                targetingSM.OverriddenIdleTargetingState = new FixedTargetState { Target = enemy };

                // A spawned entity starts in its idle state.
                process.Post(EntityLifetimeStageEvent<Sim>.GetEvent(tank, EntityLifetimeStage.None, EntityLifetimeStage.Instantiation));
                Assert.Same(targetingSM.OverriddenIdleTargetingState, targetingSM.CurrentState);

                processor.Process(process, null);
                Assert.Equal(enemy, targetingSM.Candidates.AttackTarget.TargetEntity);
                Assert.True(targetingSM.Candidates.AttackTargetInRange);
                Assert.Single(changes);

                // Same nomination next frame: nothing to tell.
                processor.Process(process, null);
                Assert.Single(changes);

                // The check follows the Post directly, so the test expects the removal to be
                // handled before Post returns, just as the idle state is entered by the lifetime
                // event above.
                process.Post(TargetingStateMachineRemovalRequestEvent.GetEvent(tank));
                Assert.False(tank.Has<TargetingStateMachine>());
            }
            finally
            {
                processor.OnShutdown(process);
                process.TearDown();
            }
        }
    }
}
