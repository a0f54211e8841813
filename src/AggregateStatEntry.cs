/*
 * Immutable pairing of a stat runtime with an aggregate stat attributes entry, both fixed at
 * construction.
 */
namespace Carbon.Simulation
{
  public struct AggregateStatEntry
  {
    #region Fields

    public readonly IStatRuntime StatRuntime;
    public readonly AggregateStatAttributesEntry Attributes;

    #endregion

    #region Constructors

    public AggregateStatEntry(
      IStatRuntime runtime,
      AggregateStatAttributesEntry attributes)
    {
      StatRuntime = runtime;
      Attributes = attributes;
    }

    #endregion
  }
}
