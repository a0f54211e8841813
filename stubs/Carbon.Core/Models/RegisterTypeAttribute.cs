// Stands in for the absent engine: registers a processor type with the host's model (no simulation effect).
using System;

namespace Carbon.Core.Models
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterTypeAttribute : Attribute
    {
        public RegisterTypeAttribute(bool runsDuringFastForward, bool supportsHeroSelection, bool needsBroadcastNotifications)
        {
        }
    }
}
