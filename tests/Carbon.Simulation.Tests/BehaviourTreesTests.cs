/*
 * Drives a behaviour-tree processor and an execute-tree node by hand inside a running example-host
 * session, with a stub tree that writes what it is asked to do into a shared log. The first test
 * binds a profiler and the log as result consumer, initializes the processor, makes three entities
 * of which two get a tree, runs one Process and snapshots the log before shutdown. The second
 * gives a soldier a group-member component whose active ability carries a stub tree, ticks the
 * node once, and expects that tree restarted.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Services;
using Carbon.Core.Utility.Profiler;
using Carbon.Simulation;
using Carbon.Simulation.BehaviourTree;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // The behaviour-tree processor, driven in a running session of the example host on the
    // simulation's thread.
    [Collection(ExampleHostCollection.Name)]
    public class BehaviourTreesTests
    {
        // Notes which entity's context each tick was given, and how often results were flushed.
        private sealed class Log : INodeResultConsumer<AIContext>
        {
            /// <summary>
            /// Shared by the consumer and every stub tree of a test, so the entries' order shows
            /// the order of ticks, restarts and flushes.
            /// </summary>
            public readonly List<string> Lines = new List<string>();

            /// <summary>
            /// Node results are ignored; only flushes are logged.
            /// </summary>
            public void ConsumeNodeResult(AIContext context, BehaviourTree<AIContext> behaviourTree, ID<IBehaviourTreeNodeID> nodeID, BehaviourTreeNodeResult nodeResult) { }
            public void Flush() => Lines.Add("flush");
        }

        private sealed class Tree : IBehaviourTree<AIContext>
        {
            public Log Log;
            public string Name;
            public Entity<Sim> Owner;

            public INodeResultProducer<AIContext> NodeResultProducer => null;
            public BehaviourTreeAttributes<AIContext> Attributes => null;
            public void Deactivate(AIContext context) { }
            public void Restart() => Log.Lines.Add(Name + " restarts");
            public BehaviourTreeNodeResult Tick(AIContext context)
            {
                // Comparing the context's entity with the tree's owner makes a context handed to
                // the wrong tree show up as "ticks another entity".
                Log.Lines.Add(Name + (context.Entity.Equals(Owner) ? " ticks its own entity" : " ticks another entity"));
                return BehaviourTreeNodeResult.Success;
            }
        }

        [Fact]
        public void EachEntityWithATreeTicksItWithItsOwnContextAndTheResultsAreFlushed()
        {
            var log = new Log();
            string[] seen = null;
            SessionSteps.RunInSession(firstFrame: 0, step: sim =>
            {
                var processor = new BehaviourTreeProcessor();
                ((IUse<ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(new ScopeBasedProfiler<SimProfilerCategory>());
                ((IUse<INodeResultConsumer<AIContext>>)processor).Bind(log);
                // Initialized before any entity or tree exists; OnShutdown below runs in finally
                // so the processor is shut down even when a step throws.
                processor.OnInitialize(sim);
                try
                {
                    foreach (string label in new[] { "scout", "rock", "guard" })
                    {
                        Entity<Sim> entity = sim.MakeEntity(label);
                        // The rock gets no tree component, so it must not appear in the log:
                        // entities without a tree are skipped.
                        if (label != "rock")
                        {
                            var component = entity.AddComponent(new BehaviourTreeComponent<AIContext>());
                            component.BehaviourTree = new Tree { Log = log, Name = label, Owner = entity };
                            // The context names the same entity as the tree's Owner, which is what
                            // a correct tick logs as "its own entity".
                            component.Context = new AIContext(entity, null, sim, null);
                        }
                    }

                    processor.Process(sim, null);
                    // Taken at once: where the session runs the processor too, it ticks the trees
                    // again at the end of the frame.
                    seen = log.Lines.ToArray();
                }
                finally
                {
                    processor.OnShutdown(sim);
                }
            });

            // Scout and guard each ticked with their own context, each tick followed by a flush,
            // and nothing for the rock.
            Assert.Equal(new[] { "scout ticks its own entity", "flush", "guard ticks its own entity", "flush" }, seen);
        }

        [Fact]
        public void AnExecuteTreeNodeRestartsTheTreeOfItsMembersAbility()
        {
            var log = new Log();
            SessionSteps.RunInSession(firstFrame: 0, step: sim =>
            {
                Entity<Sim> soldier = sim.MakeEntity("soldier");
                var member = soldier.AddComponent(new AIGroupMemberComponent<Sim>());
                member.AIGroupEntity = sim.MakeEntity("squad");
                member.ActiveAbility = new AbilityAttributes { Type = AbilityType.Attack };
                // The ability stored here is the same object as ActiveAbility, which is how the
                // node, reading from the group member's abilities, finds the charge tree.
                member.GroupMemberAbilities.Add(new GroupMemberAbility(member.ActiveAbility, Target<Sim>.None, Target<Sim>.None, new Tree { Log = log, Name = "charge" }, false));
                var node = new ExecuteBehaviourTreeNode(new AIExecuteBehaviourTreeNodeAttributes { SourceType = ExecuteBehaviourTreeSourceType.GroupMemberAbility });
                node.Tick(new AIContext(soldier, null, sim, null));
            });

            // Only a restart: the node does not tick the charge tree in this step.
            Assert.Equal(new[] { "charge restarts" }, log.Lines);
        }
    }
}
