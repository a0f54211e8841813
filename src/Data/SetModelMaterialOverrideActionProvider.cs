/*
 * Holds a material asset descriptor and builds a SetModelMaterialOverrideAction from this
 * provider; ClearModelMaterialOverrideActionProvider builds the action that carries no material.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation.Datum;
using Carbon.Simulation.Validation;
using System.Runtime.CompilerServices;
using Carbon.Core.Utility;


namespace Carbon.Simulation.Data
{
    [AttributeType]
    public sealed class SetModelMaterialOverrideActionProvider : ActionProviderBase
    {
        /// <summary>
        /// Has no initializer, so Material holds its type's default until assigned; the asset
        /// attribute on the property points asset selection at the units/materials bundle sub-path.
        /// </summary>
        private StreamableAssetDescriptor mMaterial;

        [PropertyMetadata(true, "Custom material", "Rendering", "The material asset to use")]
        [StreamableAssetTypeProperty(AssetBundleSubPath="units/materials")]
        public StreamableAssetDescriptor Material
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mMaterial; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mMaterial = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            return new Carbon.Simulation.SetModelMaterialOverrideAction(this);
        }
    }
}
