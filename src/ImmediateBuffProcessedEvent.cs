/*
 * Defines a pooled external event that carries one buff request. GetEvent reserves an instance
 * from CarbonPool and stores the request reference. Clone passes that same reference to GetEvent.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Events;
using Carbon.Core.Pooling;

namespace Carbon.Simulation
{
    public sealed class ImmediateBuffProcessedEvent : ExternalEvent<ImmediateBuffProcessedEvent>
    {
        public ModifyBuffRequest<Sim> Request { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ImmediateBuffProcessedEvent Clone()
        {
            // The clone shares the request object instead of copying its buff list.
            return GetEvent(Request);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ImmediateBuffProcessedEvent GetEvent(ModifyBuffRequest<Sim> request)
        {
            ImmediateBuffProcessedEvent toReturn = CarbonPool<ImmediateBuffProcessedEvent>.Reserve();
            toReturn.Request = request;

            return toReturn;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
        }
    }
}
