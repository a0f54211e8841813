/*
 * One talking head line: an avatar asset, subtitle text, an audio trigger string, remaining
 * display time and priority as Q64 Real values, and a callback typed
 * IParameterizedActionDelegate<bool>.
 */
using Carbon.Core;
using Carbon.Core.Types;
using Carbon.Core.Numerics;
using Carbon.Attributes;
using Carbon.Core.Delegates;

namespace Carbon.Simulation.ScriptModules
{
    public class TalkingHeadLine
    {
        public StreamableAssetDescriptor        Avatar;
        public string                           Subtitle;
        public string                           AudioTrigger;
        public Carbon.Core.Numerics.Q64.Real    RemainingDisplayTime;
        public Carbon.Core.Numerics.Q64.Real    Priority;
        public IParameterizedActionDelegate<bool> Callback;
    }
}
