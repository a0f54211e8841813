/*
 * Wraps armor attributes in a pooled component. Reserve takes an instance from the base pool and
 * stores the attributes on it. Release clears them, so a reused instance starts with none.
 */
using Carbon.Core.Entities;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    public class ArmorComponent : PooledComponentBase<Sim, ArmorComponent>
    {
        // Fields -------------------------------
        private ArmorAttributes mArmorAttributes;

        // Properties ---------------------------
        public ArmorAttributes Attributes { get { return mArmorAttributes; } private set { mArmorAttributes = value; } }

        // Methods ------------------------------
        public static ArmorComponent Reserve(ArmorAttributes attributes)
        {
            ArmorComponent result = Reserve();
            result.Attributes = attributes;

            return result;
        }

        protected override void OnPoolObjectReleased()
        {
            // Dropping the reference keeps a pooled instance from holding the previous owner's
            // attributes.
            Attributes = null;
        }
    }
}
