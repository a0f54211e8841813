using System.Runtime.CompilerServices;
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;
using Carbon.Simulation.Data;

namespace Carbon.Simulation
{
    using System.Collections.Generic;

    /// <summary>
    /// What an ability builds, as the AI's infrastructure reads it: the tags of the building and the
    /// target of the tasks that check it.
    /// </summary>
    public sealed class AbilityBuiltInfo
    {
        public TagSet Tags = new TagSet();
        public Entity<Sim> Target;
    }
}
