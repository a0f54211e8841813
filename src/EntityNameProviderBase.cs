using Carbon.Attributes;

namespace Carbon.Simulation
{
    /// <summary>
    /// Blueprint element that names the entity from a label type and a label format; the
    /// blueprint lists both among its buffable references.
    /// </summary>
    public abstract class EntityNameProviderBase : EntityBlueprintElement
    {
        public ObjectBase LabelType { get; set; }

        public ObjectBase LabelFormat { get; set; }
    }
}
