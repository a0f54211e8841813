/*
 * Blueprint data for an entity's weapons: one primary binding, an array of secondary bindings and
 * a policy on concurrent firing, plus a PermanentWeapons property computed from them. Both binding
 * kinds share a blueprint reference and an enabled-by-default flag. The secondary binding
 * overrides the blueprint property only to add RequiredReference, so a secondary must name a
 * blueprint while a primary may leave it unset. PermanentWeapons leaves out a primary whose
 * blueprint does not resolve.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Collections;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
	[AttributeType]
	public sealed class WeaponEntityArrayAttributes : EntityBlueprintElement, IBuffableReferencesProvider
	{
		[PropertyMetadata(true, "Primary Weapon", "Weapons", "The primary weapon for the owning entity.")]
		public PrimaryWeaponBinding PrimaryWeapon
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[PropertyMetadata(true, "Multi Weapon Firing Policy", "Weapons", "Whether other weapons can fire concurrently with the leading weapon when there are multiple weapons in this loadout.")]
		public MultiWeaponFiringPolicy MultiWeaponFiringPolicy
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[PropertyMetadata(true, "Secondary Weapons", "Weapons", "The secondary weapon(s) for the owning entity.")]
		public SecondaryWeaponBinding[] SecondaryWeapons
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		/// <summary>
		/// The weapons the entity holds for good: the primary weapon (when it names a blueprint),
		/// then the secondaries. Computed from the two, not stored.
		/// </summary>
		[LitJson.JsonIgnore(LitJson.JsonIgnore.OnReadWrite)]
		[PropertyMetadata(false, "", "", "")]
		public WeaponBindingBase[] PermanentWeapons
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				var weapons = new System.Collections.Generic.List<WeaponBindingBase>();
				// The three checks short-circuit in order, so a missing binding, a missing
				// reference or an unresolved blueprint each drop the primary without dereferencing
				// null. Example: a primary with an unresolved blueprint plus two secondaries gives
				// an array of length two.
				if (PrimaryWeapon != null && PrimaryWeapon.Blueprint != null && PrimaryWeapon.Blueprint.Resolved != null)
				{
					weapons.Add(PrimaryWeapon);
				}
				// Secondaries are added unfiltered: there is no blueprint check, and null elements
				// pass through as they are.
				if (SecondaryWeapons != null)
				{
					weapons.AddRange(SecondaryWeapons);
				}
				// Builds a new array on every read, so cache the result rather than reading the
				// property repeatedly in a loop.
				return weapons.ToArray();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public WeaponEntityArrayAttributes()
		{ }

		#region IBuffableReferencesProvider

		/// <summary>
		/// Explicit implementation, so it can be reached only through an
		/// IBuffableReferencesProvider reference. The caller supplies the scratchpad set.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		void IBuffableReferencesProvider.GetBuffableReferences(BBIHashSet<ObjectBase> scratchpad)
		{ }

		#endregion  // IBuffableReferencesProvider
	}

	/// <summary>
	/// Base class for the primary and secondary bindings. Blueprint is virtual so that a subclass
	/// can re-declare it with extra attributes.
	/// </summary>
	public abstract class WeaponBindingBase
	{
		[PropertyMetadata(true, "Weapon Blueprint", "Weapon", "The entity blueprint representing the weapon.")]
		public virtual Reference<EntityBlueprint> Blueprint
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[PropertyMetadata(true, "Enabled by Default", "Weapon", "Whether this weapon is enabled by default on spawn.")]
		public bool EnabledByDefault
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}
	}

	public sealed class PrimaryWeaponBinding : WeaponBindingBase
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public PrimaryWeaponBinding()
		{ }
	}

	public sealed class SecondaryWeaponBinding : WeaponBindingBase
	{
		/// <summary>
		/// Overrides the base property to add RequiredReference. Because the property is virtual,
		/// reads through a WeaponBindingBase reference also reach this override.
		/// </summary>
		[RequiredReference]
		public override Reference<EntityBlueprint> Blueprint
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public SecondaryWeaponBinding()
		{ }
	}
}
