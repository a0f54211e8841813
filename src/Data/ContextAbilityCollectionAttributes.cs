/*
 * Describes which ability an entity casts when it is given a target, split by whether that target
 * is a ground position or an entity. Each ContextAbilityAttributes entry pairs one required
 * ability reference with two requirement references that are not marked as required.
 * ContextAbilityCollectionAttributes holds two arrays of these entries, one per kind of target.
 * Choosing an entry from an array is left to the code that reads these arrays.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Io;
using Carbon.Logging;
using Carbon.Simulation.Actions;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
  /// <summary>
  /// Container to hold the abilities that will be cast based on the type of context.
  /// </summary>
  public class ContextAbilityAttributes
  {
    private Reference<AbilityAttributes> mAbility;
    private Reference<RequirementBase> mCasterRequirement;
    private Reference<RequirementBase> mTargetRequirement;

    /// <summary>
    /// This is marked RequiredReference, unlike the two requirements below. An entry is therefore
    /// expected to name an ability, while either requirement may be left unset.
    /// </summary>
    [PropertyMetadata(true, "Ability", "Ability", "Ability to cast using the context's target."), RequiredReference]
    public Reference<AbilityAttributes> Ability { [MethodImpl(MethodImplOptions.NoInlining)] get => mAbility; [MethodImpl(MethodImplOptions.NoInlining)] set => mAbility = value; }

    /// <summary>
    /// Checked against the entity doing the casting. The one below is checked against the clicked
    /// target, so an entry can filter on both sides.
    /// </summary>
    [PropertyMetadata(true, "Caster Requirement", "Requirement", "Requirement the caster must pass for this context ability to be chosen")]
    public Reference<RequirementBase> CasterRequirement { [MethodImpl(MethodImplOptions.NoInlining)] get => mCasterRequirement; [MethodImpl(MethodImplOptions.NoInlining)] set => mCasterRequirement = value; }

    [PropertyMetadata(true, "Target Requirement", "Requirement", "Requirement to match on the clicked target for this ability to be chosen")]
    public Reference<RequirementBase> TargetRequirement { [MethodImpl(MethodImplOptions.NoInlining)] get => mTargetRequirement; [MethodImpl(MethodImplOptions.NoInlining)] set => mTargetRequirement = value; }
  }

  /// <summary>
  /// Collection of the context abilities. This is to be handled by Unit and Structure Logic for performance.
  /// </summary>
  [AttributeType]
  public sealed class ContextAbilityCollectionAttributes : ObjectBase
  {
    /// <summary>
    /// These are the entries for a position target. Because this is an array, the order is kept,
    /// and the same ability may appear in several entries with different requirements.
    /// </summary>
    private ContextAbilityAttributes[] mOnGroundContextAbilities;
    /// <summary>
    /// These are the entries for an entity target, laid out the same way as the ground list.
    /// </summary>
    private ContextAbilityAttributes[] mOnEntityContextAbilities;

    [PropertyMetadata(true, "On ground", "Ability context", "Abilities this entity can trigger if the target is a position")]
    public ContextAbilityAttributes[] OnGroundContextAbilities { [MethodImpl(MethodImplOptions.NoInlining)] get => mOnGroundContextAbilities; [MethodImpl(MethodImplOptions.NoInlining)] set => mOnGroundContextAbilities = value; }

    [PropertyMetadata(true, "On entity", "Ability context", "Abilities this entity can trigger if the target is an entity")]
    public ContextAbilityAttributes[] OnEntityContextAbilities { [MethodImpl(MethodImplOptions.NoInlining)] get => mOnEntityContextAbilities; [MethodImpl(MethodImplOptions.NoInlining)] set => mOnEntityContextAbilities = value; }
  }
}
