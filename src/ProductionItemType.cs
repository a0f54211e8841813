/*
 * What a production item makes: nothing, an entity or a tech.
 */
namespace Carbon.Simulation
{
    public enum ProductionItemType
    {
        None,
        Entity,
        Tech
    }
}
