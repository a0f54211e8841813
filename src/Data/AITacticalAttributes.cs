/*
 * Blueprint element data that lists the tactical waves an AI commander can perform, held as a
 * plain array of wave attributes.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class AITacticalAttributes : EntityBlueprintElement
    {
        private AITacticalWaveAttributes[] tacticalWaveAttributesCollection;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AITacticalAttributes()
        {
        }

        /// <summary>
        /// The setter stores whatever array it is given, including null. Keeping each wave greater
        /// than the one before it is left to the data itself.
        /// </summary>
        [PropertyMetadata(true, "Tactical Wave Attributes Collection", "",
            "The collection of tactical waves that this commander can perform. Each item in the collection should be greater than the previous one")]
        public AITacticalWaveAttributes[] TacticalWaveAttributesCollection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => tacticalWaveAttributesCollection;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => tacticalWaveAttributesCollection = value;
        }
    }
}
