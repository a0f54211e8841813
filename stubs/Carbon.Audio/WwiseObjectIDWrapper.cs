// Stands in for the absent engine: a sound object's id as game data stores it.
namespace Carbon.Audio
{
    public struct WwiseObjectIDWrapper
    {
        public uint Id { get; set; }

        public static explicit operator WwiseShortID(WwiseObjectIDWrapper wrapper) => new WwiseShortID(wrapper.Id);
    }
}
