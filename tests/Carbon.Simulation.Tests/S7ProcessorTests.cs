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
    public class S7ProcessorTests
    {
        private sealed class BareEntityProcess : EntityProcess<Sim, SimCreationPayload>
        {
            public override void SetUp()
            {
                SetUp(16, 8, null, null);
            }
        }

        [Fact]
        public void AnEntityBecomesAwareOfNearbyEntitiesOfItsOwnCommanderOnly()
        {
            var process = new BareEntityProcess();
            ((IUse<PoolConfigProvider>)process).Bind(new PoolConfigProvider());
            process.SetUp();
            var processor = new AwarenessProcessor();
            try
            {
                // Radius 10 + 2 buffer = 12.
                var movement = new GlobalMovementAttributes { AvoidanceAwarenessRadius = 10 };
                ((IUse<GameAttributes>)processor).Bind(new GameAttributes { GlobalMovementAttributes = movement.CreateEntityReference() });
                ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(new ScopeBasedProfiler<SimProfilerCategory>());
                processor.OnInitialize(process);

                EntitySystem<Sim> entities = process.EntitySystem;
                Entity<Sim> red = entities.CreateEntity("red");
                Entity<Sim> blue = entities.CreateEntity("blue");
                Entity<Sim> watcher = Unit(entities, red, 0, 0);
                watcher.AddComponent(new AwarenessComponent());
                Entity<Sim> friendNear = Unit(entities, red, 11, 0);
                Unit(entities, red, 13, 0);
                Unit(entities, blue, 0, 5);
                Entity<Sim> friendAcrossCell = Unit(entities, red, -5, -5);

                processor.Process(process, null);
                var awarenesses = watcher.GetComponent<AwarenessComponent>().Awarenesses;
                Assert.Equal(2, awarenesses.Count);
                Assert.Contains(friendNear, awarenesses);
                Assert.Contains(friendAcrossCell, awarenesses);

                // The list is rebuilt each frame, not appended to.
                processor.Process(process, null);
                Assert.Equal(2, awarenesses.Count);
            }
            finally
            {
                processor.OnShutdown(process);
                process.TearDown();
            }
        }

        // Nominates one fixed attack target in range on every tick.
        private sealed class FixedTargetState : TargetingStateBase
        {
            public Entity<Sim> Target;
            public override Type GetType() => typeof(FixedTargetState);
            public override int GetChecksum() => 0;
            public override TargetCandidates Enter(Entity<Sim> entity, TargetingStateMachinePayload payload) => TargetCandidates.None;
            public override TargetCandidates Exit(Entity<Sim> entity, TargetingStateMachinePayload payload) => TargetCandidates.None;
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

                process.Post(TargetingStateMachineRemovalRequestEvent.GetEvent(tank));
                Assert.False(tank.Has<TargetingStateMachine>());
            }
            finally
            {
                processor.OnShutdown(process);
                process.TearDown();
            }
        }

        private static Entity<Sim> Unit(EntitySystem<Sim> entities, Entity<Sim> commander, int x, int y)
        {
            Entity<Sim> unit = entities.CreateEntity("unit");
            unit.AddComponent(new PositionComponent { Position3 = new Vector3(x, 0, y) });
            unit.AddComponent(new CommanderOwnership<Sim> { CommanderEntity = commander });
            return unit;
        }
    }
}
