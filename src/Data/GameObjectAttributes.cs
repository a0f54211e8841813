using System.Runtime.CompilerServices;
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// A place of the map the AI can aim at: the location, as an offset from the subject entity
    /// when relative.
    /// </summary>
    [AttributeType]
    public sealed class GameObjectAttributes : ObjectBase
    {
        [PropertyMetadata(true, "Location", "Game Object", "The location of the game object.")]
        public Vector2 Location { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [PropertyMetadata(true, "Relative To Subject", "Game Object", "Whether the location is an offset from the entity that aims at it.")]
        public bool RelativeToSubject { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Target<Sim> GetTarget(Entity<Sim> subject)
        {
            Vector2 location = RelativeToSubject && subject.TryGetComponent(out PositionComponent position) ? position.Position2 + Location : Location;
            return Target<Sim>.Create(location);
        }
    }
}
