/*
 * Serializable holder for the vitals left out of a vital transaction, referenced by their
 * VitalsAttributes.
 */
namespace Carbon.Simulation.Data
{
    using Carbon.Attributes;
    using Carbon.Core;
    using System.Runtime.CompilerServices;

    [System.Serializable]
    public class VitalsExclusionAttributes
    {
        /// <summary>
        /// List of vitals not participating in this vital transaction.
        /// </summary>
        private Reference<VitalsAttributes>[] excludedVitals;

        /// <summary>
        /// Has no initializer, so the array is null until set; callers have to handle both null and
        /// empty arrays.
        /// </summary>
        [PropertyMetadata(true, "Excluded Vitals", "Vitals", "The list of vitals to be excluded from a vitals transaction.")]
        public Reference<VitalsAttributes>[] ExcludedVitals
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => excludedVitals;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => excludedVitals = value;
        }
    }
}
