using Carbon.Attributes;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class HarvestActionProvider : EntityAccessoryActionProviderBase
    {
        /// <summary>
        /// Passes the accessory type and id through so the harvest acts on the same accessory.
        /// </summary>
        protected override ActionBase CreateAction()
        {
            HarvestActionAttributes a = new HarvestActionAttributes();
            a.AccessoryType = AccessoryType;
            a.AccessoryId = AccessoryId;
            return a;
        }
    }
}
