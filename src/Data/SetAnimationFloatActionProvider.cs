/*
 * Holds the name of an animation parameter and a float to set it to, and builds a
 * SetAnimationFloatAction that receives this provider.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Core.Utility;
using Carbon.Simulation.Datum;
using Carbon.Simulation.Validation;
using System.Runtime.CompilerServices;

namespace Carbon.Simulation.Data
{
    /// <summary>
    /// An action provider that sets an animation float
    /// </summary>
    [AttributeType]
    public sealed class SetAnimationFloatActionProvider : ActionProviderBase
    {
        #region Fields

        /// <summary>
        /// Has no initializer, so Parameter is null until it is assigned.
        /// </summary>
        private string mParameter;
        /// <summary>
        /// A plain float, unlike the Real fields other providers here use, and it defaults to 0.
        /// </summary>
        private float mValue;

        #endregion // Fields

        [RequiredString]
        [PropertyMetadata(true, "Parameter", "Animation", "The animation parameter to set")]
        public string Parameter
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return this.mParameter; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { this.mParameter = value; }
        }

        [PropertyMetadata(true, "Value", "Animation", "The value of the animation parameter to set")]
        public float Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mValue; }
            [MethodImpl(MethodImplOptions.NoInlining)] set { mValue = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ActionBase CreateAction()
        {
            // The provider itself is passed, so the action reaches Parameter and Value through it
            // rather than through copies taken at this point.
            return new Carbon.Simulation.SetAnimationFloatAction(this);
        }
    }
}
