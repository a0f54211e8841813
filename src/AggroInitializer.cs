/*
 * Blueprint initializer that gives an entity an AggroComponent only when its blueprint contains
 * AggroAttributes; an entity whose blueprint has none is left unchanged.
 */
namespace Carbon.Simulation
{
    using Carbon.Core;
    using Carbon.Core.Entities;
    using Carbon.Simulation.Data;

    public static class AggroInitializer
    {
        public static void Initializer (Entity<Sim> entity, EntityBlueprintElement attributes, EntityBlueprint entityBlueprint)
        {
            AggroAttributes aggroAttributes;

            if((aggroAttributes = entityBlueprint.FindElement<AggroAttributes>()) == null)
            {
                return;
            }

            entity.AttachComponent(AggroComponent.Reserve(aggroAttributes));
        }
    }
}
