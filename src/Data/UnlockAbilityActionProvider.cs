/*
 * Names an ability and a tech tree level to unlock for it, and creates an UnlockAbilityAction
 * bound to this provider.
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
  public sealed class UnlockAbilityActionProvider : ActionProviderBase
  {
    /// <summary>
    /// Required reference to the ability whose tech is unlocked. Its backing field follows the
    /// property.
    /// </summary>
    [PropertyMetadata(true, "Ability Attributes", "Action Settings", "The ability attributes to unlock"), RequiredReference]
    public Reference<AbilityAttributes> AbilityAttributes { [MethodImpl(MethodImplOptions.NoInlining)] get => mAbilityAttributes; [MethodImpl(MethodImplOptions.NoInlining)] set => mAbilityAttributes = value; }
	private Reference<AbilityAttributes> mAbilityAttributes;

    /// <summary>
    /// The level of that ability's tech to unlock, held as a TechTreeLevel value.
    /// </summary>
    [PropertyMetadata(true, "Tech Tree Level", "Action Settings", "The level for which to unlock tech for this ability")]
    public TechTreeLevel TechTreeLevel { [MethodImpl(MethodImplOptions.NoInlining)] get => mTechTreeLevel; [MethodImpl(MethodImplOptions.NoInlining)] set => mTechTreeLevel = value; }
	private TechTreeLevel mTechTreeLevel;

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override ActionBase CreateAction()
    {
      // A new action is made on each call, and it reads both settings from this provider.
      return new UnlockAbilityAction(this);
    }
  }
}
