/*
 * Checks each tactical wave entry of the AI tactical attributes and returns a failed result with a
 * fixed message at the first entry that breaks a rule. If every wave passes, or the collection is
 * empty, it returns success with an empty message.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Data;


namespace Carbon.Simulation
{
    public sealed class AITacticalAttributesValidator : AttributeValidatorBase<AITacticalAttributes>
    {
        private const string kPositive = "The base population threshold must be positive with extra random range!";
        private const string kGreater = "The min random range must be less than max random range !";

        public override ValidationResult Validate(IAttributeDatabase attributeDb, AITacticalAttributes obj)
        {
            foreach (AITacticalWaveAttributes waveAttribute in obj.TacticalWaveAttributesCollection)
            {
                // The lowest threshold a wave can roll is the base plus the min range, and it must
                // stay above zero. For example, base 5 with min range -5 sums to 0 and fails.
                if (waveAttribute.MinBaseThresholdRandomRange + waveAttribute.WaveLaunchBaseThreshold <= 0)
                {
                    return new ValidationResult(false, obj, obj.Name, kPositive);
                }

                // Checked only after the sum test, so a wave that breaks both rules reports the
                // positive-threshold message.
                if (waveAttribute.MinBaseThresholdRandomRange > waveAttribute.MaxBaseThresholdRandomRange)
                {
                    return new ValidationResult(false, obj, obj.Name, kGreater);
                }
            }

            return new ValidationResult(true, obj, obj.Name, "");
        }
    }
}
