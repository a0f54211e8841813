/*
 * Exercises an owner's entity registry through the register and request actions on the simulation
 * thread of a session. It attaches a one-registry collection to the local commander, registers two
 * other entities under a key, and hands one out. It then deregisters the other and checks the
 * EntityRegistryModifiedEvent sequence. A handed-out entity leaving the registry is what makes the
 * last request fail.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Carbon.Core.Entities;
using Carbon.Core.IO.Streams;
using Carbon.Core.Services;
using Carbon.Simulation;
using Carbon.Simulation.Commands;
using Carbon.Simulation.Data;
using CarbonSimulationExample;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    // EntityRegistryProcessor in a session of the example host: the register actions post their
    // events, the processor keeps the owner's registry.
    [Collection(ExampleHostCollection.Name)]
    public class EntityRegistryTests
    {
        [Fact]
        public void RegisteredEntitiesAreHandedOutFromTheRequestedEndAndRemovedFromTheRegistry() => SessionSteps.InSession(host =>
        {
            SessionSteps.Run(host, sim =>
            {
                Entity<Sim> owner = host.Controller.LocalSimCommander;
                var others = new List<Entity<Sim>>();
                // Takes the first two entities of the session other than the owner; the assert
                // below requires the session to have at least two.
                foreach (Entity<Sim> entity in host.Controller.EntitySystem.Query())
                {
                    if (entity != owner && others.Count < 2)
                    {
                        others.Add(entity);
                    }
                }
                Assert.Equal(2, others.Count);

                var key = new EntityRegistryKeyAttributes();
                // The registry is found by this key object, so the same key instance is passed to
                // every action below.
                var keyReference = new Carbon.Attributes.Reference<EntityRegistryKeyAttributes>();
                keyReference.SetReferenceObject(key);
                var registries = new EntityRegistryCollection();
                registries.Add(new EntityRegistryAttributes { Key = keyReference });

                var modifications = new List<(Entity<Sim> Subject, RegistryModification Modification)>();
                sim.AddHandler<EntityRegistryModifiedEvent<Sim>>(ev => modifications.Add((ev.RegistrySubject, ev.Modification)));

                // The collection component must be attached before any register action, because
                // those actions post to the owner's registry.
                owner.AttachComponent(EntityRegistryCollection<Sim>.Reserve(new EntityRegistryCollectionAttributes { EntityRegistries = registries }));
                ModifyEntityRegisterAction.Execute(owner, key, others[0], Carbon.Core.ModificationOperation.Add, sim);
                ModifyEntityRegisterAction.Execute(owner, key, others[1], Carbon.Core.ModificationOperation.Add, sim);

                var context = new ActionContext();
                // LastInRegistry picks the most recently added entry, others[1];
                // SetResultToPrincipal writes it into context.Principal.
                Assert.Equal(ActionResult.Success, RequestRegisteredEntityAction.Execute(owner, key, RequestRegisteredMode.LastInRegistry, ContextEditMode.SetResultToPrincipal, ref context, sim));
                Assert.Equal(others[1], context.Principal);

                // After this removal the registry is empty, since others[1] left when it was
                // handed out, so FirstInRegistry fails.
                ModifyEntityRegisterAction.Execute(owner, key, others[0], Carbon.Core.ModificationOperation.Remove, sim);
                Assert.Equal(ActionResult.Failure, RequestRegisteredEntityAction.Execute(owner, key, RequestRegisteredMode.FirstInRegistry, ContextEditMode.SetResultToPrincipal, ref context, sim));

                // Handing out others[1] raises its Deregistered before the explicit removal of
                // others[0] raises its own.
                Assert.Equal(new[]
                {
                    (others[0], RegistryModification.Registered),
                    (others[1], RegistryModification.Registered),
                    (others[1], RegistryModification.Deregistered),
                    (others[0], RegistryModification.Deregistered),
                }, modifications.ToArray());
            });
        });
    }
}
