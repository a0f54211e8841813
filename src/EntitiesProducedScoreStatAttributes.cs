/*
 * Editable attribute set for a per-player stat that holds a requirement filter and a blueprint
 * weight map, both exposed to the editor through property metadata.
 */
using Carbon;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Pipeline;

namespace Carbon.Simulation
{
  [AttributeType]
  public sealed class EntitiesProducedScoreStatAttributes
    : PerPlayerStatAttributesBase
  {
    #region Constructors

    public EntitiesProducedScoreStatAttributes()
    {
    }

    #endregion

    #region Properties

    [PropertyMetadata(true, "Entity Filter", "Filter", "Filter to pass for a produced entity to count towards the stat")]
    public Reference<RequirementBase> EntityFilter { get; set; }

    [PropertyMetadata(true, "Weight Map", "Weights", "Map of EntityBlueprint to weight; allows for different entity types to contribute different weighted values towards the stat")]
    public WeightedEntityBlueprintMap WeightMap { get; set; }

    #endregion

    #region Overrides

    public sealed override StatUpdaterBase CreateStatUpdater()
    {
      // Each call builds a new updater bound to this attribute instance, while buffer and state
      // creation come sealed from PerPlayerStatAttributesBase.
      return new EntitiesProducedScoreStatUpdater(this);
    }

    #endregion
  }
}
