/*
 * Checks that the commander alliance action posts one enqueue-action event for each other
 * commander whose diplomacy state is among the given flags. The process is a bare one with a pool
 * config provider bound before SetUp, and the events are collected by Principal.
 */
using System.Collections.Generic;
using Carbon.Attributes;
using Carbon.Core.Entities;
using Carbon.Simulation.Data;
using Xunit;
using Assert = Xunit.Assert;

namespace Carbon.Simulation.Tests
{
    public class AllianceActionTests
    {
        [Fact]
        public void AllianceActionEnqueuesOnlyOnOtherCommandersWhoseRelationMatchesTheFilter()
        {
            var process = new BareEntityProcess();
            ((Carbon.Core.Services.IUse<PoolConfigProvider>)process).Bind(new PoolConfigProvider());
            process.SetUp();
            try
            {
                EntitySystem<Sim> entities = process.EntitySystem;
                Entity<Sim> commander = entities.CreateEntity("commander");
                Entity<Sim> enemy = entities.CreateEntity("enemy");
                Entity<Sim> neutral = entities.CreateEntity("neutral");
                var relations = commander.AddComponent(new CommanderRelationCollection<Sim>());
                relations.Add(new CommanderRelation<Sim>(enemy, DiplomacyState.Hostile));
                relations.Add(new CommanderRelation<Sim>(neutral, DiplomacyState.Neutral));
                // The commander's relation to itself is also Hostile, yet it must not receive the
                // action.
                relations.Add(new CommanderRelation<Sim>(commander, DiplomacyState.Hostile));

                var action = new ModifyVitalsActionProvider().Action;
                var posted = new List<Entity<Sim>>();
                process.AddHandler<EnqueueActionEvent>(e => posted.Add(e.Principal));
                // The filter is Hostile or Friendly, so the Neutral commander falls outside it.
                ActionResult result = EntityCommanderAllianceAction.Execute(commander, new ActionContext(), new ActionThread(), process, action,
                                                                            DiplomacyState.Hostile | DiplomacyState.Friendly);

                Assert.Equal(ActionResult.Success, result);
                // Only enemy appears: neutral fails the filter and the commander itself is
                // skipped.
                Assert.Equal(new[] { enemy }, posted);
            }
            finally
            {
                process.TearDown();
            }
        }
    }
}
