/*
 * Holds a trigger volume descriptor as editable data and, when an action is requested, builds an
 * AddTriggerVolumeAction around this provider.
 */
using Carbon.Attributes;
using Carbon.Core;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    [AttributeType]
    public class AddTriggerVolumeActionProvider : ActionProviderBase
    {
        #region Fields

        private TriggerVolumeDescriptor mTriggerVolume;

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            // Hands over the provider itself, not the descriptor, so the action reaches
            // TriggerVolume through this object.
            return new Carbon.Simulation.AddTriggerVolumeAction(this);
        }

        [PropertyMetadata(true, "Trigger Volume", "", "The trigger volume being added or removed.")]
        public TriggerVolumeDescriptor TriggerVolume
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mTriggerVolume; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mTriggerVolume = value; }
        }
    }
}
