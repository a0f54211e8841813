using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
  /// <summary>
  /// Encapsulates data that will be shared across multiple ability logics that are part of a cluster
  /// </summary>
  [AttributeType]
  public sealed class AbilityPackageAttributes : ObjectBase
  {
    /// <summary>
    /// Abilities keyed per lifetime stage, shared by the ability logics in one cluster.
    /// </summary>
    private AbilitiesKeyedCollection mAbilityPackage;

    [PropertyMetadata(true, "Ability Package", "Ability", "A package of abilities per lifetime stage used by the AbilityCollectionAttributes")]
    public AbilitiesKeyedCollection AbilityPackage { [MethodImpl(MethodImplOptions.NoInlining)] get => mAbilityPackage; [MethodImpl(MethodImplOptions.NoInlining)] set => mAbilityPackage = value; }
  }
}
