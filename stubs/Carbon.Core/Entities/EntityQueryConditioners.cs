// Stands in for the absent engine: conditions a query's entities meet, and measures of them.
namespace Carbon.Core.Entities
{
    public enum EntityQueryConditioners
    {
        Self,
        Unengaged,
    }

    public enum AttributeMetric
    {
        Health,
    }
}
