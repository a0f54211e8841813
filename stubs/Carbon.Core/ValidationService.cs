// Stands in for the absent engine: runs the registered data validators over the entries of a database.
using System;
using System.Collections.Generic;
using Carbon.Attributes;

namespace Carbon.Core
{
    public class ValidationService
    {
        private readonly List<AttributeValidatorBase> mValidators = new List<AttributeValidatorBase>();

        public void RegisterValidator(AttributeValidatorBase validator)
        {
            mValidators.Add(validator);
        }

        // Returns the failures, each naming its entry. A validator that throws fails the entry.
        public List<ValidationResult> Validate(AttributeDatabase database)
        {
            var failures = new List<ValidationResult>();
            foreach (ObjectBase entry in database.Entries)
            {
                foreach (AttributeValidatorBase validator in mValidators)
                {
                    if (!validator.TargetType.IsInstanceOfType(entry))
                    {
                        continue;
                    }

                    ValidationResult result;
                    try
                    {
                        result = validator.ValidateObject(database, entry);
                    }
                    catch (Exception exception)
                    {
                        result = ValidationResult.Fail($"{validator.GetType().Name} threw {exception.GetType().Name}: {exception.Message}");
                    }

                    if (result != null && !result.IsPassed)
                    {
                        failures.Add(new ValidationResult(result.Object ?? entry, result.Result, result.Message));
                    }
                }
            }

            return failures;
        }
    }
}
