// Stands in for the absent engine: runs the registered data validators over the entries of a database.
using System;
using System.Collections.Generic;
using System.Reflection;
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

        // Returns the failures, each naming its entry: first those of the property metadata
        // ([RequiredReference], [RequiredString], [ValueRange]), then those of the registered
        // validators. A validator that throws fails the entry.
        public List<ValidationResult> Validate(AttributeDatabase database)
        {
            var failures = new List<ValidationResult>();
            foreach (ObjectBase entry in database.Entries)
            {
                CheckMetadata(entry, failures);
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

        private static void CheckMetadata(ObjectBase entry, List<ValidationResult> failures)
        {
            foreach (PropertyInfo property in entry.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.GetIndexParameters().Length != 0 || property.GetGetMethod() == null)
                {
                    continue;
                }

                string problem = null;
                if (property.IsDefined(typeof(RequiredReferenceAttribute)))
                {
                    object value = property.GetValue(entry);
                    if (value == null || (value is IReference reference && reference.Target == null))
                    {
                        problem = "is a required reference but names no entry";
                    }
                }
                else if (property.IsDefined(typeof(RequiredStringAttribute)))
                {
                    if (string.IsNullOrEmpty(property.GetValue(entry) as string))
                    {
                        problem = "is a required string but is empty";
                    }
                }
                else if (property.GetCustomAttribute<ValueRangeAttribute>() is ValueRangeAttribute range
                    && property.GetValue(entry) is IConvertible number)
                {
                    double value = number.ToDouble(null);
                    if (value < range.MinValue || value > range.MaxValue)
                    {
                        problem = $"is {value}, outside [{range.MinValue}, {range.MaxValue}]";
                    }
                }

                if (problem != null)
                {
                    failures.Add(new ValidationResult(entry, ValidationResult.ResultValues.Failed, $"{entry.GetType().Name}.{property.Name} {problem}."));
                }
            }
        }
    }
}
