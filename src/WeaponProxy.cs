using Carbon.Core.Entities;
using Carbon.Core.Serialization;
using Carbon.Audio;
using Carbon.Simulation.Data;
using System;

namespace Carbon.Simulation
{
    /// <summary>
    /// A holder struct representing a weapon, the entity holding it and the action
    /// taken when one of its shots hits a target.
    /// </summary>
    public struct WeaponProxy : IEquatable<WeaponProxy>
    {
        /// <summary>
        /// Constant holder for an empty <see cref="WeaponProxy"/>
        /// </summary>
        public static readonly WeaponProxy None = new WeaponProxy(null, default(Entity<Sim>), null);

        /// <summary>
        /// Weapon attributes to use when we utilize this proxy.
        /// </summary>
        public readonly WeaponAttributes Attributes;

        /// <summary>
        /// The weapon holder entity, also known as the source of this weapon.
        /// </summary>
        public readonly Entity<Sim> WeaponHolder;

        /// <summary>
        /// Action to take when a shot from this weapon hits a target.
        /// </summary>
        public readonly ActionBase OnShotHitAction;

        /// <summary>
        /// Create a weapon proxy.
        /// </summary>
        /// <param name="attributes">Weapon attributes to use.</param>
        /// <param name="weaponHolder">The weapon holder entity.</param>
        /// <param name="onShotHitAction">Action to take when a shot hits a target.</param>
        public WeaponProxy(
            WeaponAttributes attributes,
            Entity<Sim> weaponHolder,
            ActionBase onShotHitAction)
        {
            Attributes = attributes;
            WeaponHolder = weaponHolder;
            OnShotHitAction = onShotHitAction;
        }

        /// <inheritdoc />
        public override bool Equals(object obj) =>
            obj is WeaponProxy other && Equals(other);

        /// <inheritdoc />
        public override int GetHashCode()
        {
            // Null members hash as 0 and 397 mixes the fields in order, matching Equals, which
            // compares the same three members.
            int hash = Attributes != null ? Attributes.GetHashCode() : 0;
            hash = (hash * 397) ^ WeaponHolder.GetHashCode();
            hash = (hash * 397) ^ (OnShotHitAction != null ? OnShotHitAction.GetHashCode() : 0);
            return hash;
        }

        /// <inheritdoc />
        public bool Equals(WeaponProxy other)
        {
            // Attributes and action compare by reference, not by value: two proxies with equal but
            // distinct attribute objects are not equal.
            return ReferenceEquals(Attributes, other.Attributes)
                && WeaponHolder.Equals(other.WeaponHolder)
                && ReferenceEquals(OnShotHitAction, other.OnShotHitAction);
        }

        /// <summary>
        /// Check for object equality.
        /// </summary>
        /// <param name="lhs">First object.</param>
        /// <param name="rhs">Second object.</param>
        /// <returns>True if equal, false if not.</returns>
        public static bool operator ==(WeaponProxy lhs, WeaponProxy rhs) => lhs.Equals(rhs);

        /// <summary>
        /// Check for object inequality.
        /// </summary>
        /// <param name="lhs">First object.</param>
        /// <param name="rhs">Second object.</param>
        /// <returns>True if not equal, false if equal.</returns>
        public static bool operator !=(WeaponProxy lhs, WeaponProxy rhs) => !(lhs == rhs);
    }
}
