/*
 * Tests the action providers one by one. It checks that the RemoveEntity validator needs a despawn
 * method and that RemoveEntityAction turns kill and despawn into the matching posted events. It
 * checks that undoing a spawn bound to its action destroys what it spawned. A counting child
 * action checks that a sequence which undoes its children when it succeeds is not undone a second
 * time by a later undo.
 */
using System.Collections.Generic;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    /// <summary>
    /// Joins the example-host collection, so xUnit never runs it in parallel with the other tests
    /// in that collection.
    /// </summary>
    [Collection(ExampleHostCollection.Name)]
    public class ActionsTests
    {
        [Fact]
        public void RemoveEntityProviderWithoutADespawnMethodIsRejected()
        {
            var validator = new RemoveEntityActionProviderValidator();

            // Only the provider matters to this check, so the first argument is passed as null.
            Assert.False(validator.Validate(null, new RemoveEntityActionProvider { RemoveMethod = DespawnMethod.None }).IsPassed);
            Assert.True(validator.Validate(null, new RemoveEntityActionProvider { RemoveMethod = DespawnMethod.Kill }).IsPassed);
        }

        [Fact]
        public void RemoveEntityKillsWithNoKillerAndDespawnPostsADespawn()
        {
            var entities = new EntitySystem<Sim>(8, 4);
            var unit = entities.CreateEntity("unit");
            // The lists are read right after each Execute, so these checks depend on the handlers
            // having already run by then.
            var events = new SynchronousEventSystem();
            var killed = new List<(Entity<Sim> Entity, Entity<Sim> Killer)>();
            var despawned = new List<Entity<Sim>>();
            events.AddHandler<TriggerEntityKillRequestEvent>(e => killed.Add((e.EntityToKill, e.KillingEntity)));
            events.AddHandler<TriggerEntityDespawnEvent>(e => despawned.Add(e.EntityToDespawn));

            Assert.Equal(ActionResult.Success, RemoveEntityAction.Execute(unit, DespawnMethod.Kill, events));
            // Kill posts a kill request with Entity.None as the killer and posts no despawn.
            Assert.Equal(new[] { (unit, Entity<Sim>.None) }, killed);
            Assert.Empty(despawned);

            // The same unit is used again: killed still holds one entry afterwards, so Despawn
            // posts only a despawn event.
            Assert.Equal(ActionResult.Success, RemoveEntityAction.Execute(unit, DespawnMethod.Despawn, events));
            Assert.Equal(new[] { unit }, despawned);
            Assert.Single(killed);
        }

        // "Place markers" made bound to its action and removed by immediate destroy: undoing it
        // destroys its two markers at once.
        [Fact]
        public void UndoingABoundSpawnWithImmediateDestroyDestroysItsSpawns() => SessionSteps.InSession(host =>
        {
            var provider = host.Database.GetObject<SpawnEntitiesActionProvider>("Place markers");
            // This changes the provider taken from the session's database, so the new lifetime and
            // remove method apply to the Execute below.
            provider.SpawnedLifetimeBehaviour = SpawnedEntitiesLifetime.BoundWithAction;
            provider.BoundEntitiesRemoveMethod = DespawnMethod.ImmediateDestroy;
            SessionSteps.Run(host, sim =>
            {
                var state = (SpawnEntitiesAction.State)provider.Action.GetStateContainer();
                // A spawn bound to its action reports Executing rather than Success, and records
                // what it spawned in state.SpawnedEntities.
                Assert.Equal(ActionResult.Executing, SpawnEntitiesAction.Execute(BuffsTests.Scout(sim), Target<Sim>.Create(new Vector2(30, 30)), provider.SpawnPayloads, provider.SpawnPlacements, provider.SpawnedLifetimeBehaviour, sim, host.Map, state, true, Orientation2.LocalForward, false));
                // The spawned entities are copied before the undo, so the check below does not
                // depend on what the undo leaves in the state.
                var markers = new List<Entity<Sim>>(state.SpawnedEntities);
                Assert.Equal(2, markers.Count);

                Assert.True(ActionHelper.TryUndo(provider.Action, state));
                Assert.All(markers, marker => Assert.False(marker.IsValid));
            });
        });

        [Fact]
        public void ASequenceThatUndidItsChildrenOnSuccessDoesNotUndoThemAgain()
        {
            var child = new CountingUndoProvider();
            var childReference = new Carbon.Attributes.Reference<ActionProviderBase>();
            childReference.SetReferenceObject(child);
            var sequence = new SequentialCompositeActionProvider { SequentialActions = new[] { childReference }, UndoActionsOnSuccess = true };
            var state = (SequentialCompositeAction.State)sequence.Action.GetStateContainer();

            // With UndoActionsOnSuccess set, the successful run already undoes the child once. The
            // later TryUndo must add nothing, so Undos stays at 1.
            Assert.Equal(ActionResult.Success, SequentialCompositeAction.Execute(sequence.SequentialActions, true, state, new ActionContext(), null, new ActionThread()));
            ActionHelper.TryUndo(sequence.Action, state);

            Assert.Equal(1, child.Undos);
        }

        private sealed class CountingUndoProvider : ActionProviderBase
        {
            /// <summary>
            /// Counts Undo calls from every action made by this provider.
            /// </summary>
            public int Undos;

            protected override ActionBase CreateAction() => new CountingUndoAction(this);
        }

        /// <summary>
        /// Succeeds at once and counts each undo, so the test can see how many times it was undone.
        /// </summary>
        private sealed class CountingUndoAction : ActionBase<CountingUndoProvider>, IUndoAction
        {
            public CountingUndoAction(CountingUndoProvider provider) : base(provider)
            {
            }

            public override ActionProviderBase ActionProvider => mActionProvider;

            protected override ActionResult OnExecute(ActionStateContainer state, ref ActionContext context, ActionDependencies dependencies, ActionThread thread) => ActionResult.Success;

            public void Undo(ActionStateContainer state) => ++mActionProvider.Undos;
        }
    }
}
