/*
 * Declares an editor-configured requirement that compares a subject's spot state against State,
 * relative to the contextual commander, using the chosen operation.
 */
using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;

namespace Carbon.Simulation
{
  [AttributeType]
  public sealed class SpotStateRequirement : RequirementBase
  {
    #region Editor Properties
    [PropertyMetadata(true, "State", "Requirement", "The spot state of the subject, relative to the contextual commander, being compared against")]
    public SpotState State { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

    [PropertyMetadata(true, "Operation", "Requirement", "The comparison method used to compare the subject's spot state")]
    public OperationType Operation { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    #endregion
  }
}
