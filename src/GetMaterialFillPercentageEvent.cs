using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Events;

namespace Carbon.Simulation
{
    /// <summary>
    /// Tells the presentation how far a constructor's construction is paid (its payment progress
    /// bar), each time the construction queue processor tries to pay it.
    /// </summary>
    public sealed class GetMaterialFillPercentageEvent : ExternalEvent<GetMaterialFillPercentageEvent>
    {
        public GetCostPayload Payload { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GetMaterialFillPercentageEvent GetEvent(GetCostPayload payload)
        {
            GetMaterialFillPercentageEvent ev = Pool.GetEvent();
            ev.Payload = payload;
            return ev;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override GetMaterialFillPercentageEvent Clone()
        {
            GetMaterialFillPercentageEvent copy = Pool.GetEvent();
            copy.Payload = Payload;
            return copy;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnEventReleased()
        {
            Payload = default;
        }
    }
}
