/*
 * Gives an entity the number of garrison slots it takes up. It reports that size and the element's
 * own Suid through IOccupantAttributes.
 */
using Carbon.Attributes;
using Carbon.Core;
using LitJson;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class GarrisonOccupantAttributes : EntityBlueprintElement, IOccupantAttributes
    {
        int m_OccupantSize;
        [ValueRange(MinValue = 0)]
        [PropertyMetadata(true, "Occupant Size", "Garrison", "How many slots this occupant needs to be garrisoned")]
        public int OccupantSize
        {
            get { return m_OccupantSize; }
            set { m_OccupantSize = value; }
        }

        // IOccupantAttribute
        [JsonIgnore]
        [PropertyMetadata(false,"", "","")]
        int IOccupantAttributes.Size {get {return OccupantSize;}}
        /// <summary>
        /// Unlike the host attributes, the occupant reports its real Suid rather than the invalid
        /// one.
        /// </summary>
        [JsonIgnore]
        [PropertyMetadata(false,"", "","")]
        Suid IOccupantAttributes.OccupantSuid {get {return Suid;}}
    }
}
