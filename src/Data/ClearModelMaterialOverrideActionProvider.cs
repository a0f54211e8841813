/*
 * Holds no settings, unlike the provider that sets a material override, and only builds a
 * ClearModelMaterialOverrideAction that receives this provider.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Datum;
using Carbon.Simulation.Validation;

using System.Runtime.CompilerServices;


namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class ClearModelMaterialOverrideActionProvider : ActionProviderBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new Carbon.Simulation.ClearModelMaterialOverrideAction(this);
        }
    }
}
