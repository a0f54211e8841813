// Stands in for the absent engine: the sound tags handed to the host with an audio event.
using System.Collections.Generic;

namespace Carbon.Audio
{
    public class AudioTagCollection : List<AudioTag>
    {
        public AudioTagCollection() { }

        public AudioTagCollection(int capacity) : base(capacity) { }
    }
}
