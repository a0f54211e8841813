/*
 * Wires a subsystem through ServiceContext and follows an entity from creation to destruction.
 * Spawner receives the entity system and event system through IUse bindings. On SetUp it makes an
 * entity with a Health component and posts a creation event. The test checks the event, the
 * component and the alive query, then unbinding on TearDown and invalidation on destroy.
 */
using System.Collections.Generic;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Simulation;
using Xunit;

namespace Carbon.Simulation.Tests
{
    public class EntitiesTests
    {
        private sealed class TestWorld : EntityType
        {
        }

        private sealed class Health
        {
            public int Points = 5;
        }

        // Gets its services from ServiceContext; on SetUp makes an entity and posts the project's EntityCreatedEvent.
        private sealed class Spawner : ISetUp, IUse<EntitySystem<TestWorld>>, IUse<IEventSystem>
        {
            public EntitySystem<TestWorld> Entities;
            public IEventSystem Events;

            void IUse<EntitySystem<TestWorld>>.Bind(EntitySystem<TestWorld> service) => Entities = service;
            void IUse<EntitySystem<TestWorld>>.Unbind(EntitySystem<TestWorld> service) => Entities = null;
            void IUse<IEventSystem>.Bind(IEventSystem service) => Events = service;
            void IUse<IEventSystem>.Unbind(IEventSystem service) => Events = null;

            public void SetUp()
            {
                var entity = Entities.CreateEntity("tank");
                entity.Add<Health>();
                Events.Post(EntityCreatedEvent<TestWorld>.GetEvent(entity, "tank"));
            }

            public void TearDown()
            {
            }
        }

        /// <summary>
        /// Copies the alive query into a list so it can be compared and counted.
        /// </summary>
        private static List<Entity<TestWorld>> Alive(EntitySystem<TestWorld> entities)
        {
            var alive = new List<Entity<TestWorld>>();
            foreach (var entity in entities.QueryAlive())
            {
                alive.Add(entity);
            }
            return alive;
        }

        [Fact]
        public void ServiceBoundEntityCreatedAndEventHandled()
        {
            var entities = new EntitySystem<TestWorld>(8, 4);
            var events = new SynchronousEventSystem();
            var created = new List<EntityCreatedEvent<TestWorld>>();
            // Each created event is appended to the list, so its count shows how many were posted.
            events.AddHandler<EntityCreatedEvent<TestWorld>>(created.Add);

            // Services are added before the subsystem, and SetUp is called last. The test expects
            // the spawner's bindings to be in place when its SetUp runs.
            var context = new ServiceContext();
            context.AddService(entities);
            context.AddService<IEventSystem>(events);
            var spawner = new Spawner();
            context.AddSubsystem(spawner);
            context.SetUp();

            Assert.Single(created);
            var entity = created[0].CreatedEntity;
            Assert.Equal("tank", created[0].CreatedEntityDebugLabel);
            Assert.True(entity.IsValid);
            // Health's field starts at 5, so this shows the component came from Add<Health>().
            Assert.Equal(5, entity.Get<Health>().Points);
            Assert.Equal(new[] { entity }, Alive(entities));

            // TearDown unbinds the services, which clears the spawner's Entities field.
            context.TearDown();
            Assert.Null(spawner.Entities);
            // Destroying the entity makes its handle invalid and leaves no entity alive.
            entities.DestroyEntity(entity);
            Assert.False(entity.IsValid);
            Assert.Empty(Alive(entities));
        }
    }
}
