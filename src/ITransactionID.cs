using Carbon.Core.Entities;

namespace Carbon.Simulation
{
    /// <summary>
    /// Marks the ID space of inventory transactions of one entity kind (ID&lt;ITransactionID&lt;TEntity&gt;&gt;).
    /// </summary>
    public interface ITransactionID<TEntity> where TEntity : EntityType
    {
    }
}
