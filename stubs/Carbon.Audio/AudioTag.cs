// Stands in for the absent engine: a sound tag, which keeps its id and name for the host's audio.
namespace Carbon.Audio
{
    public readonly struct AudioTag
    {
        public readonly WwiseShortID Id;
        public readonly string Name;

        public AudioTag(WwiseShortID id, string name)
        {
            Id = id;
            Name = name;
        }

        public override string ToString() => Name ?? Id.ToString();
    }
}
