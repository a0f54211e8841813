/*
 * Pairs a spline's ID with the payload attributes laid along it.
 */
using Carbon.Core.Data;

namespace Carbon.Levels
{
    public struct SplineToPayload
    {
        public SplineID Spline;
        public SplinePayloadAttributes Payload;
    }
}
