/*
 * Holds two checks without a session. The first folds a requirement tree through
 * RequirementValidator, using a leaf that always counts as met. The second feeds PlayerSlotManager
 * a slot-initialized event and looks commanders and players up by slot, entity and network ID.
 */
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Services;
using Carbon.Network;
using Carbon.Simulation;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class ComponentStateTests
    {
        // A requirement kind the base validator has no handler for: it counts as satisfied.
        private sealed class UnhandledRequirement : RequirementBase
        {
        }

        /// <summary>
        /// Returns the subject itself as the relative entity, so the validator needs no other
        /// entity to look up.
        /// </summary>
        private sealed class SelfValidator : RequirementValidator<Sim>
        {
            protected override Entity<Sim> FindRelativeEntity(Entity<Sim> subject, RequirementBase requirementData) => subject;
        }

        /// <summary>
        /// The combinators hold references rather than requirements, so each child is wrapped here
        /// first.
        /// </summary>
        private static Reference<RequirementBase> Ref(RequirementBase requirement)
        {
            var reference = new Reference<RequirementBase>();
            reference.SetReferenceObject(requirement);
            return reference;
        }

        /// <summary>
        /// Each helper wraps every child through Ref and builds the matching combinator node.
        /// </summary>
        private static RequirementBase And(params RequirementBase[] children) => new AndRequirement { Requirements = System.Array.ConvertAll(children, Ref) };
        private static RequirementBase Or(params RequirementBase[] children) => new OrRequirement { Requirements = System.Array.ConvertAll(children, Ref) };
        private static RequirementBase None(params RequirementBase[] children) => new NoneRequirement { Requirements = System.Array.ConvertAll(children, Ref) };
        private static RequirementBase Not(RequirementBase child) => new NotRequirement { Requirement = Ref(child) };

        [Fact]
        public void RequirementValidatorCombinesRequirementsThroughItsRegisteredHandlers()
        {
            var validator = new SelfValidator();
            // No real entity is needed, because the only leaf used is the unhandled requirement.
            var context = new RequirementContext<Sim>(Entity<Sim>.Null);
            RequirementBase met = new UnhandledRequirement();
            // Negating the always-met leaf gives a requirement that is never met.
            RequirementBase unmet = Not(met);

            Assert.False(validator.CheckRequirementsSatisfied(context, unmet));
            // And fails as soon as one child fails.
            Assert.False(validator.CheckRequirementsSatisfied(context, And(met, unmet)));
            // Not(unmet) is met, so both children of this And hold.
            Assert.True(validator.CheckRequirementsSatisfied(context, And(met, Not(unmet))));
            Assert.True(validator.CheckRequirementsSatisfied(context, Or(unmet, met)));
            Assert.False(validator.CheckRequirementsSatisfied(context, Or(unmet, unmet)));
            // None is met only when no child is met; a single met child (next line) makes it fail.
            Assert.True(validator.CheckRequirementsSatisfied(context, None(unmet, unmet)));
            Assert.False(validator.CheckRequirementsSatisfied(context, None(unmet, met)));
        }
    
        [Fact]
        public void PlayerSlotManagerKeepsEachSlotsCommanderAndPlayerAtTheSlotsIndex()
        {
            // The entities are only used as lookup keys here.
            var entities = new EntitySystem<Sim>(8, 4);
            Entity<Sim> first = entities.CreateEntity("first");
            Entity<Sim> second = entities.CreateEntity("second");
            var slots = new PlayerSlotManager();
            var events = new SynchronousEventSystem();
            ((IUse<IEventSystem>)slots).Bind(events);

            // The entries are out of slot order on purpose, with slot 1 first. The lookups below
            // show that each commander is placed at its SlotIndex, not at its position in the
            // list.
            var commanders = new List<CommanderInitializationInfo>
            {
                new CommanderInitializationInfo { SlotIndex = 1, CommanderEntity = second, ControllingPlayerID = new NetworkPlayerID(22) },
                new CommanderInitializationInfo { SlotIndex = 0, CommanderEntity = first, ControllingPlayerID = new NetworkPlayerID(11) },
            };
            SlotCommandersInitializedEvent initialized = SlotCommandersInitializedEvent.GetEvent(commanders, null);
            // Local slot 1 holds the second entity, so that entity becomes LocalControlEntity.
            initialized.LocalSlot = 1;
            // The asserts follow straight after Post, so they rely on the synchronous system
            // having run the handler already.
            events.Post(initialized);

            Assert.Equal(second, slots.LocalControlEntity);
            Assert.Equal(0, slots.GetPlayerSlotByControlEntity(first));
            Assert.Equal(first, slots.GetControlEntityByNetworkID(new NetworkPlayerID(11)));
            Assert.Equal(1, slots.GetPlayerSlotByNetworkID(new NetworkPlayerID(22)));
        }
    }
}
