using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // A consistency record that keeps nothing, for processors stepped by hand.
    internal sealed class NoRecord : IConsistencyRecord
    {
        public void BeginSection(Name sectionName) { }
        public void EndSection(Name sectionName) { }
        public void AddElement(Name name, int value) { }
        public void NoOp(Name name) { }
    }

    // A command that runs its probe on the simulation thread, on the frame it is scheduled for;
    // what the probe throws is kept in Failure.
    internal abstract class ProbeCommand : SimCommandBase<ProbeCommand>
    {
        public volatile bool Executed;
        public Exception Failure;
        public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

        public override void Execute(SimulationBase sim)
        {
            try
            {
                Run((Sim.Simulation)sim);
            }
            catch (Exception e)
            {
                Failure = e;
            }
            Executed = true;
            Done.Set();
        }

        protected abstract void Run(Sim.Simulation sim);

        public override bool ValidateSim(EntitySystem<Sim> againstEntities) => true;

        public override bool ValidatePres<TPresEntity>(EntitySystem<TPresEntity> againstEntities, ICommanderInteractionProvider<TPresEntity> allowedInteractions, EntityMap<Sim, TPresEntity> entityMap) => true;

        protected override int OnGetChecksum() => 0;

        protected override void OnWrite(BinaryStreamWriter writer)
        {
        }

        protected override void OnRead(BinaryStreamReader reader)
        {
        }
    }

    // Runs a given step on the simulation thread.
    internal sealed class StepCommand : ProbeCommand
    {
        public Action<Sim.Simulation> Step;

        protected override void Run(Sim.Simulation sim) => Step(sim);
    }

    // Sessions of the example host, and steps run in them on the simulation thread.
    internal static class SessionSteps
    {
        internal static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        // Starts a session over the data folder (null: the shipped data), keeping its checkpoints
        // in the given folder (null: none), and waits until the given frame is processed (0: no
        // wait).
        internal static ExampleHost StartSession(string dataFolder = null, uint firstFrame = 1, string checkpointFolder = null)
        {
            var host = new ExampleHost(dataFolder ?? System.IO.Path.Combine(AppContext.BaseDirectory, "data")) { CheckpointFolder = checkpointFolder };
            host.Start();
            if (firstFrame > 0)
            {
                Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute >= firstFrame, Timeout));
            }
            return host;
        }

        // Sets the campaign mode of the data's simulation settings.
        internal static void SetCampaignMode(JsonArray data, bool campaign)
        {
            foreach (JsonNode entry in data)
            {
                if ((string)entry["type"] == "SimulationBaseSettings")
                {
                    entry["IsCampaignMode"] = campaign;
                }
            }
        }

        // Writes the shipped data, as the change leaves it, to a new temporary folder.
        internal static string WriteData(Action<JsonArray> change)
        {
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var data = JsonNode.Parse(File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "data", "game.json"))).AsArray();
            change?.Invoke(data);
            File.WriteAllText(System.IO.Path.Combine(folder, "game.json"), data.ToJsonString());
            return folder;
        }

        // Starts a session over the shipped data as the change leaves it (written to a temporary
        // folder, deleted once the session has started), as StartSession does.
        internal static ExampleHost StartChangedSession(Action<JsonArray> change, uint firstFrame = 1, string checkpointFolder = null)
        {
            string dataFolder = WriteData(change);
            try
            {
                return StartSession(dataFolder, firstFrame, checkpointFolder);
            }
            finally
            {
                Directory.Delete(dataFolder, true);
            }
        }

        // Adds player slot 1 (team 5603, commander item 10) to the data: its loadout starts at the
        // point, facing west.
        internal static void AddSecondSlot(JsonArray data, string name, string playerType, int x, int y, int loadout)
        {
            data[0]["PlayerLoadouts"].AsArray().Add(JsonNode.Parse(
                @"{ ""SlotID"": 1, ""Name"": """ + name + @""", ""PlayerType"": """ + playerType + @""", ""Roster"": { ""Commander"": { ""ItemID"": 10, ""ItemLevel"": 0 } } }"));
            data[2]["StartLocations"].AsArray().Add(JsonNode.Parse(
                @"{ ""MapLocation"": { ""X"": " + x + @", ""Y"": " + y + @" }, ""Orientation"": ""West"", ""Team"": 5603, ""Loadout"": " + loadout + " }"));
        }

        // Adds the AI's slot ("Bot", of type AI) at (40, 40) with the loadout.
        internal static void AddAISlot(JsonArray data, int loadout) => AddSecondSlot(data, "Bot", "AI", 40, 40, loadout);

        internal static void EndSession(ExampleHost host)
        {
            host.Controller.ScheduleCommand(new SimCommandEnd());
            host.WaitUntil(() => host.Controller.ThreadsShouldExitNow, Timeout);
            // The tick thread reads the simulation once more after it signals its exit; a Stop
            // before that read tears the simulation down under it.
            Thread.Sleep(50);
            host.Stop();
        }

        // Schedules the probe and waits until it has run (and, if asked, until its frame is fully
        // processed); what it threw fails the caller.
        internal static void Run(ExampleHost host, ProbeCommand probe, bool untilNextFrame = false)
        {
            Assert.True(host.Controller.ScheduleCommand(probe));
            Assert.True(host.WaitUntil(() => probe.Executed, Timeout));
            Assert.Null(probe.Failure);
            if (untilNextFrame)
            {
                uint frame = host.Frames.LastProcessedSimFrame.Absolute;
                Assert.True(host.WaitUntil(() => host.Frames.LastProcessedSimFrame.Absolute > frame, Timeout));
            }
        }

        internal static void Run(ExampleHost host, Action<Sim.Simulation> step, bool untilNextFrame = false)
        {
            Run(host, new StepCommand { Step = step }, untilNextFrame);
        }

        // Runs the test with the session's host and ends the session.
        internal static void InSession(ExampleHost host, Action<ExampleHost> test)
        {
            try
            {
                test(host);
            }
            finally
            {
                EndSession(host);
            }
        }

        // Starts a session over the shipped data, runs the test with its host and ends the session.
        internal static void InSession(Action<ExampleHost> test)
        {
            InSession(StartSession(), test);
        }

        // Runs the test on the scene and ends its session.
        internal static void InSession<TScene>(TScene scene, Action<TScene> test) where TScene : SessionScene
        {
            InSession(scene.Host, host => test(scene));
        }

        // Reads a value on the simulation thread, once the frame after this step is processed.
        internal static T Read<T>(ExampleHost host, Func<T> read)
        {
            T value = default;
            Run(host, sim => value = read(), untilNextFrame: true);
            return value;
        }

        // Steps frames (at most maxFrames) until the condition holds; false if it never does.
        internal static bool StepUntil(ExampleHost host, Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; ++i)
            {
                if (Read(host, condition))
                {
                    return true;
                }
            }
            return false;
        }

        // Steps the given number of frames, each fully processed.
        internal static void Steps(ExampleHost host, int frames)
        {
            for (int i = 0; i < frames; ++i)
            {
                Run(host, sim => { }, untilNextFrame: true);
            }
        }

        // Runs frames until the condition holds on the simulation thread; fails if it does not
        // within the timeout.
        internal static void RunUntil(ExampleHost host, Func<Sim.Simulation, bool> condition)
        {
            bool done = false;
            DateTime end = DateTime.UtcNow + Timeout;
            while (!done && DateTime.UtcNow < end)
            {
                Run(host, sim => done = condition(sim), untilNextFrame: true);
            }
            Assert.True(done);
        }

        // The entity's ability orders, active and queued.
        internal static int Orders(Entity<Sim> entity)
        {
            AbilityOrdersComponent orders = entity.GetComponent<AbilityOrdersComponent>();
            return orders.ActiveOrderStack.Count + orders.OrderQueue.Count;
        }

        // The player's command, for the local commander: the casters cast the ability at the
        // targets (none: no target). It returns once the command is scheduled or, untilOrdered,
        // once it has become the casters' order; the queue option says how it joins their orders.
        internal static void Cast(ExampleHost host, AbilityAttributes ability, IEnumerable<Entity<Sim>> casters, IEnumerable<Target<Sim>> targets, bool untilOrdered = false,
                                  OrderQueueOption queueOption = OrderQueueOption.Enqueue)
        {
            var casterCollection = new Collection<Entity<Sim>>();
            foreach (Entity<Sim> caster in casters)
            {
                casterCollection.Add(caster);
            }
            var targetCollection = new Collection<Target<Sim>>();
            foreach (Target<Sim> target in targets)
            {
                targetCollection.Add(target);
            }
            var command = new AbilityCommand();
            command.Setup(ability, casterCollection, targetCollection, queueOption);
            command.Initialize(host.Controller.LocalSimCommander);
            if (!untilOrdered)
            {
                Assert.True(host.Controller.ScheduleCommand(command));
                return;
            }
            var created = new ConcurrentQueue<AbilityAttributes>();
            Carbon.Core.Events.EventHandler<AbilityOrderCreatedEvent> handler = e => created.Enqueue(e.Ability);
            host.Controller.SimEventSystem.AddHandler(handler);
            Assert.True(host.Controller.ScheduleCommand(command));
            Assert.True(host.WaitUntil(() => created.Contains(ability), Timeout));
            host.Controller.SimEventSystem.RemoveHandler(handler);
        }

        // The command as it comes back from a write and a read through the command stream.
        internal static T WriteAndRead<T>(T command) where T : SimCommandBase, new()
        {
            var stream = new MemoryStream();
            command.Write(new BinaryStreamWriter(stream));
            stream.Position = 0;
            var read = new T();
            read.Read(new BinaryStreamReader(stream));
            return read;
        }

        // The player's kill command, for the local commander, on the entity.
        internal static void Kill(ExampleHost host, Entity<Sim> entity)
        {
#pragma warning disable 0618
            var kill = new KillEntityCommand();
#pragma warning restore 0618
            var targets = new Collection<Entity<Sim>>();
            targets.Add(entity);
            kill.Setup(targets);
            kill.Initialize(host.Controller.LocalSimCommander);
            Assert.True(host.Controller.ScheduleCommand(kill));
        }

        // The caster casts the named ability at the targets (none: no target).
        internal static void Cast(ExampleHost host, string ability, Entity<Sim> caster, params Target<Sim>[] targets)
        {
            Cast(host, host.Database.GetObject<AbilityAttributes>(ability), new[] { caster }, targets);
        }

        // Starts a session, runs the probe in it and ends the session.
        internal static void RunInSession(Action<Sim.Simulation> step, uint firstFrame = 1)
        {
            RunInSession(new StepCommand { Step = step }, firstFrame);
        }

        internal static void RunInSession(ProbeCommand probe, uint firstFrame = 1)
        {
            ExampleHost host = StartSession(null, firstFrame);
            try
            {
                Run(host, probe);
            }
            finally
            {
                EndSession(host);
            }
        }

        // Starts a session and runs each step as a command on its own frame, each after the
        // previous step's frame is fully processed.
        internal static void RunSteps(uint firstFrame, params Action<Sim.Simulation>[] steps)
        {
            RunSteps(StartSession(null, firstFrame), steps);
        }

        // Runs each step in the session as above, then ends the session.
        internal static void RunSteps(ExampleHost host, params Action<Sim.Simulation>[] steps)
        {
            InSession(host, _ =>
            {
                foreach (Action<Sim.Simulation> step in steps)
                {
                    Run(host, step, untilNextFrame: true);
                }
            });
        }

        // A completed entity of the blueprint at the point, of the commander (or of nobody) and a
        // child of the parent (null: of the commander).
        internal static Entity<Sim> Make(Sim.Simulation sim, Entity<Sim> commander, string blueprint, Vector2 position, Entity<Sim>? parent = null)
        {
            return sim.MakeAndInitializeEntity(new EntityMakerPayload<SimCreationPayload>
            {
                Label = blueprint,
                Blueprint = sim.AttributeDB.GetObject<EntityBlueprint>(blueprint),
                LifetimeStage = EntityLifetimeStage.Completed,
                CreationPayload = new SimCreationPayload
                {
                    CommanderEntity = commander,
                    ParentEntity = parent ?? commander,
                    HasPosition = true,
                    Position = new Vector3(position, 0),
                    HasOrientation = true,
                },
            });
        }

        // The entities that have the component.
        internal static List<Entity<Sim>> With<TComponent>(Sim.Simulation sim) where TComponent : class
        {
            var entities = new List<Entity<Sim>>();
            foreach (Entity<Sim> entity in sim.EntitySystem.Query().HasAll<TComponent>())
            {
                entities.Add(entity);
            }
            return entities;
        }

        // The one commander of type AI.
        internal static Entity<Sim> AICommander(Sim.Simulation sim)
        {
            return With<Commander<Sim>>(sim).Single(commander => commander.GetComponent<Commander<Sim>>().PlayerType == PlayerType.AI);
        }
    }
    // A session of the example host that a test steps frame by frame; it waits at most MaxFrames
    // for a condition.
    internal class SessionScene
    {
        public ExampleHost Host;
        public int MaxFrames = 60;

        public T Read<T>(Func<T> read) => SessionSteps.Read(Host, read);

        public bool StepUntil(Func<bool> condition) => SessionSteps.StepUntil(Host, condition, MaxFrames);

        public void Steps(int frames) => SessionSteps.Steps(Host, frames);
    }

    // An entity process with no initializers or processors; posted events go to its handlers at once.
    internal sealed class BareEntityProcess : EntityProcess<Sim, SimCreationPayload>
    {
        public override void SetUp()
        {
            SetUp(16, 8, null, null);
        }

        // A process set up with the pool configuration; the caller tears it down.
        internal static BareEntityProcess Started()
        {
            var process = new BareEntityProcess();
            ((Carbon.Core.Services.IUse<Carbon.Attributes.PoolConfigProvider>)process).Bind(new Carbon.Attributes.PoolConfigProvider());
            process.SetUp();
            return process;
        }

        // An entity at (x, 0, z).
        internal Entity<Sim> MakeAt(string label, int x, int z)
        {
            Entity<Sim> entity = EntitySystem.CreateEntity(label);
            entity.AddComponent(new PositionComponent { Position3 = new Vector3(x, 0, z) });
            return entity;
        }
    }

    // Parts of the simulation run by hand on its thread.
    internal static class ByHand
    {
        // One execution of the action for the principal with a tick's time on the thread; the
        // action's services are the session's entity process (where actions post their requests).
        internal static ActionResult Run(Sim.Simulation sim, ActionProviderBase provider, ActionStateContainer state, Entity<Sim> principal, ActionThread thread)
        {
            var context = new ActionContext { Principal = principal, EfficiencyScalar = Real.One, Accessory = Target<Sim>.None };
            thread.SetRemainingTickTime((Real)0.1);
            return provider.Action.Execute(state, ref context, new ActionDependencies(null, (Real)0.1, sim.SimRNG, sim, null, null, null, null, null), thread);
        }

        // The processor with a profiler bound, as the session binds it to the processors it runs.
        internal static T Profiled<T>(T processor) where T : SimProcessorBase
        {
            ((Carbon.Core.Services.IUse<Carbon.Core.Utility.Profiler.ScopeBasedProfiler<SimProfilerCategory>>)processor).Bind(new Carbon.Core.Utility.Profiler.ScopeBasedProfiler<SimProfilerCategory>());
            return processor;
        }
    }
}
