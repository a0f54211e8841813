using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// The simulation's entity kind: every simulation entity is an Entity&lt;Sim&gt;, and the
    /// simulation's processors run over an EntityProcess&lt;Sim, SimCreationPayload&gt;.
    /// </summary>
    public sealed partial class Sim : EntityType
    {
        /// <summary>
        /// The faction experience of the game's factions.
        /// </summary>
        public FactionExperienceManager FactionExperienceManager { get; } = new FactionExperienceManager();

        /// <summary>
        /// The entity holding the weapon entity (the weapon-owner step of an entity relation,
        /// which SimEntityRelationHelper binds). The weapon keeps its holder in its Weapon
        /// component; a weapon has an owner while that holder still holds it in its weapon array,
        /// and an entity that is no weapon has none.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool GetWeaponOwner(Entity<Sim> weaponEntity, out Entity<Sim> weaponOwner)
        {
            if (WeaponHelper.TryGetWeaponHolderFromWeapon<Sim, Weapon>(weaponEntity, out weaponOwner))
            {
                return true;
            }

            weaponOwner = Entity<Sim>.None;
            return false;
        }
    }
}
