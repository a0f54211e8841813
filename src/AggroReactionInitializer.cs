/*
 * Blueprint initializer that attaches an AggroReactionComponent only when the blueprint holds
 * AggroReactionAttributes, so only such entities can report hits or react to reports in
 * AggroReactionProcessor.
 */
namespace Carbon.Simulation
{
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Simulation.Data;

    public static class AggroReactionInitializer
    {
        public static void Initializer (Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            AggroReactionAttributes aggroReactionAttributes;

            if((aggroReactionAttributes = entityBlueprint.FindElement<AggroReactionAttributes>()) == null)
            {
                return;
            }

            entity.AttachComponent(AggroReactionComponent.Reserve(aggroReactionAttributes));
        }
    }
}
