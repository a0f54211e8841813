/*
 * A pooled predicate delegate over simulation entities that holds a requirement and a requirement
 * validator as fields.
 */
using Carbon.Core.Delegates;
using Carbon.Core.Entities;
using Carbon.Pathing;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Delegates
{
  public sealed class TriggerVolumeFilterRequirementDelegate : PooledDelegateBase<TriggerVolumeFilterRequirementDelegate>, IParameterizedPredicateDelegate<Entity<Sim>>
  {
    private RequirementBase mRequirements;
    private RequirementValidator<Sim> mRequirementValidator;

    //----------------- Reference Counting ------------------------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPoolObjectReleased()
    {
    }

    //----------------- IParameterizedPredicateDelegate -----------------------
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Execute(Entity<Sim> predicateEntity)
    {
      // The predicate answers true for every entity, so when it is used as a filter it lets all
      // entities through.
      return true;
    }
  }
}
