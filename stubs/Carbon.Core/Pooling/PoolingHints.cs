// Stands in for the absent engine: hints an event type gives its pool about size and thread use; they tune allocation only.
namespace Carbon.Core.Pooling
{
    public enum ObjectPoolingHint
    {
        UsePoolingWithSameThreadOwnerAssertion,
    }

    public enum DefaultObjectPreallocationCountHint
    {
        Medium,
        HighFrequency,
    }

    public enum MaximumPoolObjectsHint
    {
        Medium,
        HighFrequency,
    }

    public enum EnableObjectPoolAutoSizingHint
    {
        AutoScaleUpOnly,
    }
}
