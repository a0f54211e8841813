/*
 * A pooled request to ping the map for a commander, carrying the commander, a ping type and a
 * position. GetEvent reserves an instance from sInstances and fills all three values. Clone makes
 * a second pooled event with the same values. OnEventReleased returns the instance to the pool,
 * where a later GetEvent may reuse it.
 */
using Carbon.Core;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Pipeline;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation
{
    public sealed class MapPingRequestEvent : ExternalEvent<MapPingRequestEvent>
    {
        private Entity<Sim> mForCommander;
        private MapPingType mType;
        private Vector3 mAtPosition;

        public Entity<Sim> ForCommander
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mForCommander; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mForCommander = value; }
        }

        public MapPingType Type
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mType; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mType = value; }
        }

        public Vector3 AtPosition
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mAtPosition; }
            [MethodImpl(MethodImplOptions.NoInlining)] private set { mAtPosition = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static MapPingRequestEvent GetEvent(Entity<Sim> forCommander, MapPingType type, Vector3 atPosition)
        {
            // The setters are private, so a reserved instance gets its values only here and keeps
            // them until it is released.
            MapPingRequestEvent instance = sInstances.Reserve();

            instance.ForCommander = forCommander;
            instance.Type = type;
            instance.AtPosition = atPosition;

            return instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override MapPingRequestEvent Clone()
        {
            MapPingRequestEvent instance = GetEvent(ForCommander, Type, AtPosition);

            return instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            // Once this object is back in the pool, any reference a listener kept may later show
            // another request's values.
            sInstances.Release(this);
        }
    }
}
