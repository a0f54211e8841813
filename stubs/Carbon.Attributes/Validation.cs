// Stands in for the absent engine: data validators and their results.
using System;

namespace Carbon.Attributes
{
    public class ValidationResult
    {
        public enum ResultValues
        {
            Passed,
            Failed,
        }

        public static readonly ValidationResult Pass = new ValidationResult(null, ResultValues.Passed, string.Empty);
        public static readonly ValidationResult Passed = Pass;

        public ValidationResult(object obj, ResultValues result, string message = "")
        {
            Object = obj;
            Result = result;
            Message = message;
        }

        public ValidationResult(bool passed, ObjectBase obj, string name, string message)
            : this(obj, passed ? ResultValues.Passed : ResultValues.Failed, message)
        {
        }

        public object Object { get; }

        public ResultValues Result { get; }

        public string Message { get; }

        public bool IsPassed => Result == ResultValues.Passed;

        public static ValidationResult Fail(string message) => new ValidationResult(null, ResultValues.Failed, message);
    }

    public abstract class AttributeValidatorBase
    {
        public abstract Type TargetType { get; }

        public abstract ValidationResult ValidateObject(IAttributeDatabase attributeDb, ObjectBase obj);
    }

    public abstract class AttributeValidatorBase<T> : AttributeValidatorBase where T : ObjectBase
    {
        public override Type TargetType => typeof(T);

        public abstract ValidationResult Validate(IAttributeDatabase attributeDb, T obj);

        public override ValidationResult ValidateObject(IAttributeDatabase attributeDb, ObjectBase obj) => Validate(attributeDb, (T)obj);
    }
}
