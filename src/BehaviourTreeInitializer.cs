/*
 * Blueprint initializer hook: each entity built from a blueprint element gets a behaviour tree
 * component for that element's tree attributes, unless it already has one.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Entities;
using Carbon.Core.Pipeline;

namespace Carbon.Simulation
{
  public static class BehaviourTreeInitializer
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Initializer(Entity<Sim> entity, EntityBlueprintElement attributes,
      EntityBlueprint entityBlueprint)
    {
      BehaviourTreeHelper.AddBehaviourTreeComponent(entity,attributes.AIBehaviourTreeAttributes);
    }
  }
}
