/*
 * Declares an editor-configured requirement that compares the owner entity's lifetime stage, using
 * the chosen operation.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation
{
  [AttributeType]
  public sealed class EntityLifetimeStageRequirement : RequirementBase
  {
    #region Editor Properties
    [PropertyMetadata(true, "Operation", "Requirement", "Operation to use")]
    public OperationType Operation { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    /// <summary>
    /// The editor's stage picker hides None and Shutdown, so neither can be chosen there.
    /// </summary>
    [RestrictedEnumView(RestrictedEnumViewAttribute.RestrictionType.Exclusion, typeof(EntityLifetimeStage), EntityLifetimeStage.None, EntityLifetimeStage.Shutdown)]
    [PropertyMetadata(true, "Lifetime Stage", "Requirement", "Which lifetime stage the owner entity must be in")]
    public EntityLifetimeStage LifetimeStage { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    #endregion
  }
}
