/*
 * Editable list of blueprint and weight entries, stored in a keyed collection that takes each
 * entry's key from its EntityBlueprint reference. A separate nested comparer matches ObjectBase
 * instances by ID.
 */
using Q64 = Carbon.Core.Numerics.Q64;
using Carbon.Attributes;
using Carbon.Core;
using System.Collections.Generic;

namespace Carbon.Simulation
{
  #region WeightedEntityBlueprintEntry

  /// <summary>
  /// Mutable struct, so an entry copied out of the map is separate from the stored one.
  /// </summary>
  public struct WeightedEntityBlueprintEntry
  {
    #region Fields

    private Reference<EntityBlueprint> mEntityBlueprint;
    private Core.Numerics.Q64.Real mWeight;

    #endregion

    #region Properties

    [RequiredReference]
    [PropertyMetadata(true, "Entity Blueprint", "Weighted Entry", "The EntityBlueprint for this entry")]
    public Reference<EntityBlueprint> EntityBlueprint { get => mEntityBlueprint; set => mEntityBlueprint = value; }
    [PropertyMetadata(true, "Weight", "Weighted Entry", "The weight multiplier for this entry")]
    public Core.Numerics.Q64.Real Weight { get => mWeight; set => mWeight = value; }

    #endregion
  }

  #endregion

  #region WeightedEntityBlueprintMap

  public class WeightedEntityBlueprintMap : Core.Collections.KeyedCollection<EntityBlueprint, WeightedEntityBlueprintEntry>
  {
    #region ObjectBaseEqualityComparer

    public class ObjectBaseEqualityComparer : IEqualityComparer<ObjectBase>
    {
      #region Static Fields

      /// <summary>
      /// The comparer has no fields, so this single shared instance serves every caller.
      /// </summary>
      public static readonly WeightedEntityBlueprintMap.ObjectBaseEqualityComparer Instance = new WeightedEntityBlueprintMap.ObjectBaseEqualityComparer();

      #endregion

      #region Methods

      /// <summary>
      /// Two objects are equal when their ID values match. Hashing is taken from ID as well.
      /// </summary>
      public bool Equals(ObjectBase x, ObjectBase y)
      {
        return x.ID == y.ID;
      }

      /// <summary>
      /// Explicit interface implementation, so it is reachable only through
      /// IEqualityComparer&lt;ObjectBase&gt;; hashing the same ID that Equals compares keeps equal
      /// objects in the same bucket.
      /// </summary>
      int IEqualityComparer<ObjectBase>.GetHashCode(ObjectBase obj)
      {
        return obj.ID.GetHashCode();
      }

      #endregion
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns the entry's Reference&lt;EntityBlueprint&gt;, converted to EntityBlueprint so it can
    /// serve as the key.
    /// </summary>
    protected override EntityBlueprint GetKeyForItem(WeightedEntityBlueprintEntry item)
    {
      return item.EntityBlueprint;
    }

    #endregion
  }

  #endregion
}
