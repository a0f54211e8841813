/*
 * Static check that a weapon blueprint has no FogOfWarAttributes, reporting failure through a ref
 * message instead of a ValidationResult.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;

    using Carbon.Attributes;
    using Carbon.Core;
    using Carbon.Simulation.Data;

    public class EntityBlueprintWithWeaponAttributesValidator
    {
        private const string kHasFogOfWarAttributes = "Weapon EntityBlueprint should not have FogOfWarAttributes!";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Validate(EntityBlueprint obj, ref string message)
        {
            // On failure the message is replaced and ends with a newline; on success it is left as
            // it was.
            if (obj.ContainsType<FogOfWarAttributes>())
            {
                message = kHasFogOfWarAttributes + "\n";
                return false;
            }
            return true;
        }
    }
}
