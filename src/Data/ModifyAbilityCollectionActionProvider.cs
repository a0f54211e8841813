/*
 * Holds an ability reference and an add-or-remove operation for changing an entity's set of
 * abilities. It creates a ModifyAbilityCollectionAction from itself to carry out the change.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Io;
using Carbon.Logging;
using Carbon.Simulation.Actions;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
  [AttributeType]
  public sealed class ModifyAbilityCollectionActionProvider : ActionProviderBase
  {
    private Reference<AbilityObjectBase> mAbility;
    private ModificationOperation mOperation;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ModifyAbilityCollectionActionProvider()
    {
    }

    /// <summary>
    /// This takes the broader AbilityObjectBase type rather than only AbilityAttributes, and it is
    /// a required reference.
    /// </summary>
    [PropertyMetadata(true, "Ability", "Ability", "The ability to add/remove on the entity."), RequiredReference]
    public Reference<AbilityObjectBase> Ability { [MethodImpl(MethodImplOptions.NoInlining)] get => mAbility; [MethodImpl(MethodImplOptions.NoInlining)] set => mAbility = value; }

    /// <summary>
    /// The ModificationOperation value selects whether the ability is added or removed.
    /// </summary>
    [PropertyMetadata(true, "Operation", "Ability", "If the ability should be added or removed.")]
    public ModificationOperation Operation { [MethodImpl(MethodImplOptions.NoInlining)] get => mOperation; [MethodImpl(MethodImplOptions.NoInlining)] set => mOperation = value; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override ActionBase CreateAction()
    {
      // Each call returns a new action built around this provider.
      return new ModifyAbilityCollectionAction(this);
    }
  }
}
