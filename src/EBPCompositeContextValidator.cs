/*
 * Runs a list of blueprint context validators as one, passing only when every one of them passes.
 * Each sub-validator writes its own errors to the shared builder. After each failure the composite
 * appends a source line naming that validator, or a placeholder when the reference does not
 * resolve.
 */
namespace Carbon.Simulation
{
    using System.Runtime.CompilerServices;
    using System.Text;

    using Carbon.Attributes;
    using Carbon.Core;

    [AttributeType]
    public class EBPCompositeContextValidator : EBPContextValidatorBase
    {
        private const string kValidatorSource = "(Source : {0})\n";
        private const string kUnknownSource = "(Source : Unnamed Validator)\n";
        private Reference<EBPContextValidatorBase>[] mValidatorsArray;

        [PropertyMetadataAttribute(true, "Validators", "Validator", "Validators to use")]
        public Reference<EBPContextValidatorBase>[] ValidatorsArray
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mValidatorsArray; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { mValidatorsArray = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EBPCompositeContextValidator()
        {
            // With an empty array, Validate passes without checking anything.
            mValidatorsArray = new Reference<EBPContextValidatorBase>[0];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Validate(EntityBlueprint obj, StringBuilder errorMsgs)
        {
            bool success = true;

            // Every entry runs even after an earlier failure, so all errors are collected in one
            // pass.
            foreach (Reference<EBPContextValidatorBase> subValidator in ValidatorsArray)
            {
                // A null reference, or one that resolves to null, counts as a failure through the
                // ?? false fallback.
                if (!(subValidator?.Resolved?.Validate(obj, errorMsgs) ?? false))
                {
                    ObjectBase validatorObj = subValidator?.Resolved;
                    errorMsgs.AppendFormat((validatorObj == null) ? kUnknownSource : kValidatorSource, validatorObj);
                    success = false;
                }
            }

            return success;
        }
    }
}
